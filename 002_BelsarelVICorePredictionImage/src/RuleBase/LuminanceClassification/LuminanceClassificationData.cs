/*
 * Pairs one luminance classification rule with its method tag and a rule number, forming one
 * serializable entry of the luminance rule list.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification
{
    /// <summary>
    /// The KnownType list lets the serializer restore the ILuminanceClassification property as one
    /// of these three concrete classes.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(GrayscaleLuminanceClassification))]
    [KnownType(typeof(RGBLuminanceClassification))]
    [KnownType(typeof(HSVLuminanceClassification))]
    public class LuminanceClassificationData : RuleBaseData
    {
        /// <summary>
        /// The list processor skips any entry whose method is None, even when a classification
        /// object is set.
        /// </summary>
        private LuminanceClassificationMethod _LuminanceClassificationMethod;
        private ILuminanceClassification _LuminanceClassification;

        [DataMember(Name = "luminanceClassificationMethod")]
        public LuminanceClassificationMethod LuminanceClassificationMethod { get => _LuminanceClassificationMethod; set => _LuminanceClassificationMethod = value; }
        [DataMember(Name = "luminanceClassification")]
        public ILuminanceClassification LuminanceClassification { get => _LuminanceClassification; set => _LuminanceClassification = value; }

        /// <summary>
        /// The number goes to the base class and is the value the list's start and end bounds
        /// filter on.
        /// </summary>
        public LuminanceClassificationData(LuminanceClassificationMethod luminanceClassificationMethod, ILuminanceClassification luminanceClassification, int number) 
            : base(RuleBaseType.LuminanceClassification, number)
        {
            LuminanceClassificationMethod = luminanceClassificationMethod;
            LuminanceClassification = luminanceClassification;
        }
    }
}
