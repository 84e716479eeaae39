/*
 * Holder for named blob, point-pair and line-pair lists, kept in three dictionaries that the
 * constructor creates empty. The properties only return those same instances and never replace
 * them, so callers fill in results in place by adding keys and lists.
 */
using System.Collections.Generic;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    public class ScriptParameterOutput
    {
        private Dictionary<string, List<IBlob>> _blobsDictionary;
        private Dictionary<string, List<PointPair>> _pointPairsDictionary;
        private Dictionary<string, List<LinePair>> _linePairsDictionary;

        public Dictionary<string, List<IBlob>> BlobsDictionary => this._blobsDictionary;
        public Dictionary<string, List<PointPair>> PointPairsDictionary => this._pointPairsDictionary;
        public Dictionary<string, List<LinePair>> LinePairsDictionary => this._linePairsDictionary;

        public ScriptParameterOutput()
        {
            this._blobsDictionary = new Dictionary<string, List<IBlob>>();
            this._pointPairsDictionary = new Dictionary<string, List<PointPair>>();
            this._linePairsDictionary = new Dictionary<string, List<LinePair>>();
        }
    }
}
