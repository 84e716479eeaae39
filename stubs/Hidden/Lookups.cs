// Stand-in for the hidden-string lookups pf.ebh and mc.ddz: a plain stand-in that decodes nothing and
// returns the number it is given as text.
using System.Globalization;

public static class pf
{
    public static string ebh(int id) => id.ToString(CultureInfo.InvariantCulture);
}

public static class mc
{
    public static string ddz(int id) => id.ToString(CultureInfo.InvariantCulture);
}
