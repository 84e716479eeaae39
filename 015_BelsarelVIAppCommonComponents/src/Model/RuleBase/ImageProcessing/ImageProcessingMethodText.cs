/*
 * Maps each image preprocessing method to its UI label, read from the application resources, in
 * the same way AlignmentMethodText does for alignment. The table is filled in the constructor and
 * GetTaskTypeName only reads it, so each instance returns the labels as they were when it was
 * built.
 */
using System.Collections.Generic;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    /// <summary>
    /// 各撮影画像前処理手法のUI上の名称のオブジェクトを提供するクラス
    /// </summary>
    public class ImageProcessingMethodText
    {
        /// <summary>
        /// Holds 29 entries, one for each mapped method; the field is readonly, so the table is not
        /// replaced after construction.
        /// </summary>
        private readonly Dictionary<ImageProcessingMethod, string> _textDictionary;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ImageProcessingMethodText()
        {
            // One reader serves every lookup below; each new instance creates its own reader and
            // reads all the labels again.
            var dictionary = new ResourceDictionaryReader();
            // Resource keys mostly follow the enum member names, but Resize uses the Linear key
            // and Opening and Closing use keys ending in Operation, so renaming an enum member
            // does not change its key. The collection initializer calls Add, so listing a method
            // twice throws ArgumentException when the object is built.
            _textDictionary = new Dictionary<ImageProcessingMethod, string>
            {
                { ImageProcessingMethod.Resize, dictionary.GetValue<string>("ImageProcessingMethodText_Linear") },
                { ImageProcessingMethod.Mean, dictionary.GetValue<string>("ImageProcessingMethodText_Mean") },
                { ImageProcessingMethod.Gaussian, dictionary.GetValue<string>("ImageProcessingMethodText_Gaussian") },
                { ImageProcessingMethod.BilateralFilter, dictionary.GetValue<string>("ImageProcessingMethodText_BilateralFilter") },
                { ImageProcessingMethod.Median, dictionary.GetValue<string>("ImageProcessingMethodText_Median") },
                { ImageProcessingMethod.Sharpness, dictionary.GetValue<string>("ImageProcessingMethodText_Sharpness") },
                { ImageProcessingMethod.Sobel, dictionary.GetValue<string>("ImageProcessingMethodText_Sobel") },
                { ImageProcessingMethod.Scharr, dictionary.GetValue<string>("ImageProcessingMethodText_Scharr") },
                { ImageProcessingMethod.Laplacian, dictionary.GetValue<string>("ImageProcessingMethodText_Laplacian") },
                { ImageProcessingMethod.CannyEdge, dictionary.GetValue<string>("ImageProcessingMethodText_CannyEdge") },
                { ImageProcessingMethod.Prewitt, dictionary.GetValue<string>("ImageProcessingMethodText_Prewitt") },
                { ImageProcessingMethod.Roberts, dictionary.GetValue<string>("ImageProcessingMethodText_Roberts") },
                { ImageProcessingMethod.AbsoluteBitwiseNot, dictionary.GetValue<string>("ImageProcessingMethodText_AbsoluteBitwiseNot") },
                { ImageProcessingMethod.Binarization, dictionary.GetValue<string>("ImageProcessingMethodText_Binarization") },
                { ImageProcessingMethod.Erosion, dictionary.GetValue<string>("ImageProcessingMethodText_Erosion") },
                { ImageProcessingMethod.Dilation, dictionary.GetValue<string>("ImageProcessingMethodText_Dilation") },
                { ImageProcessingMethod.Opening, dictionary.GetValue<string>("ImageProcessingMethodText_OpeningOperation") },
                { ImageProcessingMethod.Closing, dictionary.GetValue<string>("ImageProcessingMethodText_ClosingOperation") },
                { ImageProcessingMethod.InvertThreshold, dictionary.GetValue<string>("ImageProcessingMethodText_InvertThreshold") },
                { ImageProcessingMethod.Dithering, dictionary.GetValue<string>("ImageProcessingMethodText_Dithering") },
                { ImageProcessingMethod.GammaCorrection, dictionary.GetValue<string>("ImageProcessingMethodText_GammaCorrection") },
                { ImageProcessingMethod.HistogramEqualization, dictionary.GetValue<string>("ImageProcessingMethodText_HistogramEqualization") },
                { ImageProcessingMethod.Input, dictionary.GetValue<string>("ImageProcessingMethodText_Input") },
                { ImageProcessingMethod.ContrastSmoothing, dictionary.GetValue<string>("ImageProcessingMethodText_ContrastSmoothing") },
                { ImageProcessingMethod.BinarizationAdaptive, dictionary.GetValue<string>("ImageProcessingMethodText_BinarizationAdaptive") },
                { ImageProcessingMethod.Grayscale, dictionary.GetValue<string>("ImageProcessingMethodText_Grayscale") },
                { ImageProcessingMethod.Blob, dictionary.GetValue<string>("ImageProcessingMethodText_Blob") },
                { ImageProcessingMethod.Fill, dictionary.GetValue<string>("ImageProcessingMethodText_Fill") },
                { ImageProcessingMethod.BrightnessAndContrast, dictionary.GetValue<string>("ImageProcessingMethodText_BrightnessAndContrast") },
            };
        }

        /// <summary>
        /// 前処理手法の汎用名を取得する。
        /// </summary>
        /// <param name="imageProcessingMethod">撮影画像前処理手法</param>
        /// <returns>撮影画像前処理手法のUI上の名称</returns>
        public string GetTaskTypeName(ImageProcessingMethod imageProcessingMethod)
        {
            // Throws KeyNotFoundException for any method not in the table;
            // ImageProcessingMethodSelector passes its method to this call without a check.
            return _textDictionary[imageProcessingMethod];
        }
    }
}
