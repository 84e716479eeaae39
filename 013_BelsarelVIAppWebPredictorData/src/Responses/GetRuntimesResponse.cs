using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Web.Predictor.Data.Responses
{
    /// <summary>
    /// Only RuntimeNames is serialized, under the wire name "runtimeNames".
    /// </summary>
    [DataContract]
    public class GetRuntimesResponse
    {
        #region Members

        /// <summary>
        /// Gets the names of the runtimes.
        /// </summary>
        [DataMember(Name = "runtimeNames")] public List<string> RuntimeNames { get; set; }

        #endregion
    }
}
