/*
 * Exposes one classification class output as an IClassScore, forwarding ClassName and Score on
 * each read. ClassificationRegionResult builds one per class and picks its best class from their
 * Score values.
 */
using System;
using ClassificationClassOutputSource = Belsarel.VI.Core.Prediction.Image.Output.IClassificationClassOutput;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class ClassScore : IClassScore
    {
        /// <summary>
        /// Never null after construction, because the constructor throws on a null source.
        /// </summary>
        private ClassificationClassOutputSource InnerIClassificationClassOutput;
        public string ClassName { get { return InnerIClassificationClassOutput.ClassName; } }
        public double Score { get { return InnerIClassificationClassOutput.Score; } }

        public ClassScore(ClassificationClassOutputSource classificationClassOutput)
        {
            if (classificationClassOutput == null) { throw new ArgumentNullException(nameof(classificationClassOutput)); }

            InnerIClassificationClassOutput = classificationClassOutput;
        }
    }
}
