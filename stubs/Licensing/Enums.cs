// Stand-in for the enums of Belsarel.VI.Core.Licensing: a plain stand-in, only the members callers name.
namespace Belsarel.VI.Core.Licensing
{
    public enum FileStatuses
    {
        Valid,
        Warning,
        Error,
        // Other names the callers use for the same states.
        NoneError = Valid,
        Expired = Warning,
        Invalid = Error,
    }

    public enum Onlines
    {
        Online,
        Offline,
        Nocall,
    }

    public enum FileOnlines
    {
        Online,
    }

    public enum Types
    {
        Undefined,
        Local,
    }

    public enum Statuses
    {
        Undefined,
        NotResumed,
    }

    public enum Skus
    {
    }
}
