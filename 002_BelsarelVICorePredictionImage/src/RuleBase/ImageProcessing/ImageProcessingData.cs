/*
 * Pairs an ImageProcessingMethod value with an IImageProcessing step as one rule-base entry of
 * type ImageProcessing, numbered through the base class. The KnownType list tells the DataContract
 * serializer which concrete step classes may appear in the interface-typed imageProcessing member.
 * A step class missing from that list cannot be read back from serialized data. The constructor
 * stores the method value and the step as given, without checking that they match.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
    /// <summary>
    /// 画像処理を格納するデータクラス。
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(GaussianImageProcessing))]
    [KnownType(typeof(MedianImageProcessing))]
    [KnownType(typeof(MeanImageProcessing))]
    [KnownType(typeof(BilateralImageProcessing))]
    [KnownType(typeof(SharpnessImageProcessing))]
    [KnownType(typeof(ContrastSmoothingImageProcessing))]
    [KnownType(typeof(BinarizationImageProcessing))]
    [KnownType(typeof(BinarizationAdaptiveImageProcessing))]
    [KnownType(typeof(ResizeImageProcessing))]
    [KnownType(typeof(GrayscaleImageProcessing))]
    [KnownType(typeof(GammaImageProcessing))]
    [KnownType(typeof(SobelImageProcessing))]
    [KnownType(typeof(LaplacianImageProcessing))]
    [KnownType(typeof(PrewittImageProcessing))]
    [KnownType(typeof(DilateImageProcessing))]
    [KnownType(typeof(ErodeImageProcessing))]
    [KnownType(typeof(OpeningImageProcessing))]
    [KnownType(typeof(ClosingImageProcessing))]
    [KnownType(typeof(BlobImageProcessing))]
    [KnownType(typeof(FillImageProcessing))]
    [KnownType(typeof(BrightnessAndContrastImageProcessing))]
    public class ImageProcessingData : RuleBaseData
    {
        #region プロパティ変数

        /// <summary>
        /// Kept next to _ImageProcessing, but nothing in this class derives one from the other, so
        /// callers must keep the two consistent.
        /// </summary>
        private ImageProcessingMethod _ImageProcessingMethod;
        private IImageProcessing _ImageProcessing;

        #endregion // プロパティ変数

        #region プロパティ

        /// <summary>
        /// 画像処理手法を取得・設定。
        /// </summary>
        [DataMember(Name = "imageProcessingMethod")]
        public ImageProcessingMethod ImageProcessingMethod
        {
            get { return _ImageProcessingMethod; }
            set { _ImageProcessingMethod = value; }
        }

        /// <summary>
        /// 画像処理を取得・設定。
        /// </summary>
        [DataMember(Name = "imageProcessing")]
        public IImageProcessing ImageProcessing
        {
            get { return _ImageProcessing; }
            set { _ImageProcessing = value; }
        }

        #endregion // プロパティ

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="imageProcessingMethod">画像処理手法</param>
        /// <param name="imageProcessing">画像処理</param>
        /// <param name="number">番号</param>
        public ImageProcessingData(ImageProcessingMethod imageProcessingMethod, IImageProcessing imageProcessing,
            int number)
            : base(RuleBaseType.ImageProcessing, number)
        {
            // Assigned through the properties, and a null step is accepted here.
            this.ImageProcessingMethod = imageProcessingMethod;
            this.ImageProcessing = imageProcessing;
        }

        #endregion // コンストラクタ
    }
}
