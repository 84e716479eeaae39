/*
 * Error codes logged by their names as message text; each value equals the number in its name, and
 * the numbering has gaps.
 */
namespace Belsarel.VI.Core.Logging
{
    /// <summary>Message codes the image-processing rule-bases log their failures with.</summary>
    public enum VILogMessageCode
    {
        E305001 = 305001,
        E305002 = 305002,
        E305003 = 305003,
        E305004 = 305004,
        E305005 = 305005,
        E305006 = 305006,
        E305007 = 305007,
        E305008 = 305008,
        E305009 = 305009,
        E305010 = 305010,
        E305011 = 305011,
        E305012 = 305012,
        E305016 = 305016,
        E305019 = 305019
    }
}
