using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Web.Predictor.Data.Requests
{
    [DataContract]
    public class RuntimeAccessRequest
    {
        #region Members

        /// <summary>
        /// Gets or sets the machine name associated with the request.
        /// </summary>
        [DataMember(Name = "machineName")] public string MachineName { get; set; }
        /// <summary>
        /// Gets or sets the name associated with the requested runtime.
        /// </summary>
        [DataMember(Name = "runtimeName")] public string RuntimeName { get; set; }

        #endregion
        #region (De)Constructors

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public RuntimeAccessRequest() { }
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="runtimeName">The name associated with the requested runtime.</param>
        public RuntimeAccessRequest(string runtimeName)
        {
            // This is the machine running the constructor, which is the client. A deserialized
            // request carries the value sent in the payload.
            MachineName = Environment.MachineName;
            // A null runtime name aborts construction, even though MachineName is already set.
            RuntimeName = runtimeName ?? throw new ArgumentNullException($"{nameof(runtimeName)}");
        }

        #endregion
    }
}
