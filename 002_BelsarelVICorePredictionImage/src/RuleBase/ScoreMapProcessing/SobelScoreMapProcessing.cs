/*
 * Applies a Sobel derivative filter to a score map in place, with the x order, y order and kernel
 * size kept as serializable settings.
 */
using System;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Data;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
    [Serializable]
    [DataContract]
    public class SobelScoreMapProcessing : IScoreMapProcessing
    {
        /// <summary>
        /// Passed unchanged to SobelFilter; no range check happens here.
        /// </summary>
        private int _XOrder;
        private int _YOrder;
        private int _KernelSize;

        [DataMember(Name = "xOrder")]
        public int XOrder { get => _XOrder; set => _XOrder = value; }
        [DataMember(Name = "yOrder")]
        public int YOrder { get => _YOrder; set => _YOrder = value; }
        [DataMember(Name = "kernelSize")]
        public int KernelSize { get => _KernelSize; set => _KernelSize = value; }

        public SobelScoreMapProcessing(int xOrder, int yOrder, int kernelSize)
        {
            _XOrder = xOrder;
            _YOrder = yOrder;
            _KernelSize = kernelSize;
        }

        /// <summary>
        /// The image argument is ignored; only the score map is changed.
        /// </summary>
        public void Process(IImage scoreMap, IImage image = null)
        {
            if (scoreMap == null)
            {
                // A null score map raises NullReferenceException rather than
                // ArgumentNullException, with the parameter name as its message.
                throw new NullReferenceException(nameof(scoreMap));
            }

            try
            {
                scoreMap.SobelFilter(XOrder, YOrder, KernelSize);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("Process Error.", ex);
                throw;
            }
        }
    }
}
