/*
 * Holds the holder identity that a LockFile writes as JSON into its file: lock name, user, machine
 * and process id. Owner and MachineName default to empty strings.
 */
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Common
{
    [DataContract()]
    public class LockFileInfo
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "owner")]
        public string Owner { get; set; } = "";

        [DataMember(Name = "machineName")]
        public string MachineName { get; set; } = "";

        [DataMember(Name = "processId")]
        public int ProcessId { get; set; }
    }
}
