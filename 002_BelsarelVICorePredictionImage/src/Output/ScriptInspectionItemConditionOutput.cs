/*
 * Condition result for a script inspection item that carries named lists of blobs, point pairs and
 * line pairs, plus an overall flag. The constructor stores the caller's three dictionaries by
 * reference and sets the inherited Result. Count then totals every list entry across them, and
 * data-contract serialization writes the dictionaries and TotalResult under the names given.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [DataContract]
    public class ScriptInspectionItemConditionOutput : TaskInspectionItemConditionOutput
    {
        private Dictionary<string, List<IBlob>> blobsDictionary;
        private Dictionary<string, List<PointPair>> pointPairsDictionary;
        private Dictionary<string, List<LinePair>> linePairsDictionary;
        private bool totalResult;

        /// <summary>
        /// Sums list lengths over all three dictionaries, and a null or empty dictionary adds
        /// nothing. Example: blobs {"a": 2 items, "b": 1 item}, point pairs {"p": 3 items}, line
        /// pairs null gives 2 + 1 + 3 = 6. Every list value must be non-null, since reading Count
        /// on a null list throws.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;

                if ((this.BlobsDictionary?.Any() ?? false) || (this.PointPairsDictionary?.Any() ?? false) || (this.LinePairsDictionary?.Any() ?? false))
                {
                    if (this.BlobsDictionary?.Any() ?? false)
                        count += this.BlobsDictionary.Values.Sum(list => list.Count);

                    if (this.PointPairsDictionary?.Any() ?? false)
                        count += this.PointPairsDictionary.Values.Sum(list => list.Count);

                    if (this.LinePairsDictionary?.Any() ?? false)
                        count += this.LinePairsDictionary.Values.Sum(list => list.Count);
                }

                return count;
            }
        }
        [DataMember(Name = "blobsDictionary")]
        public Dictionary<string, List<IBlob>> BlobsDictionary { get => this.blobsDictionary; private set => this.blobsDictionary = value; }
        [DataMember(Name = "pointPairsDictionary")]
        public Dictionary<string, List<PointPair>> PointPairsDictionary { get => this.pointPairsDictionary; private set => this.pointPairsDictionary = value; }
        [DataMember(Name = "linePairsDictionary")]
        public Dictionary<string, List<LinePair>> LinePairsDictionary { get => this.linePairsDictionary; private set => this.linePairsDictionary = value; }
        [DataMember(Name = "totalResult")]
        public bool TotalResult { get => this.totalResult; set => this.totalResult = value; }

        /// <summary>
        /// The dictionaries are not copied, so later changes by the caller show up here and in
        /// Count; TotalResult is left false.
        /// </summary>
        public ScriptInspectionItemConditionOutput(bool result, Dictionary<string, List<IBlob>> blobsDictionary, Dictionary<string, List<PointPair>> pointPairsDictionary, Dictionary<string, List<LinePair>> linePairsDictionary)
        {
            this.Result = result;
            this.blobsDictionary = blobsDictionary;
            this.pointPairsDictionary = pointPairsDictionary;
            this.linePairsDictionary = linePairsDictionary;
        }
    }
}
