/*
 * Holds a fixed script's name, script file and a map of named string parameters, serialized under
 * lower-case data-contract names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image
{
    [Serializable]
    [DataContract]
    public class FixedScriptInformation
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "scriptFile")]
        public string ScriptFile { get; set; }

        [DataMember(Name = "parameters")]
        public Dictionary<string, string> Parameters { get; set; }

        public FixedScriptInformation()
        {
            // Starts with an empty map, so a newly built instance never has a null parameter
            // dictionary.
            Parameters = new Dictionary<string, string>();
        }
    }
}
