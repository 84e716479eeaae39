// Stand-in for Sentech.GenApiDotNET (OMRON SENTECH StApi .NET): a plain stand-in, the camera's
// feature map as name/value text.
using System.Collections.Generic;

namespace Sentech.GenApiDotNET
{
    public interface INodeMap
    {
        IDictionary<string, string> Features { get; }
    }
}
