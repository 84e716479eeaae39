/*
 * Condition result for a text-detection inspection item, holding scored text boxes. The setter
 * copies input into a new list and keeps null, and Count is zero when the list is null or empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [DataContract]
    [KnownType(typeof(ScoredTextBoundingBox))]
    public class TextDetectionInspectionItemConditionOutput : TaskInspectionItemConditionOutput
    {
        [DataMember(Name = "matches")]
        private List<IScoredTextBoundingBox> _Matches;

        public int Count => this.Matches?.Any() ?? false ? Matches.Count : 0;
        public IReadOnlyCollection<IScoredTextBoundingBox> Matches
        {
            get => _Matches;
            set => _Matches = value?.ToList();
        }
    }
}
