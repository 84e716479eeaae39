// Stand-in for the namespace Belsarel.VI.Core.Licensing.Legacy: a plain stand-in; callers import the
// namespace and use nothing from it, so it holds only an internal marker that gives it a name.
namespace Belsarel.VI.Core.Licensing.Legacy
{
    internal static class LegacyLicense
    {
    }
}
