/*
 * Performs no cropping: after both arguments are checked for null, the incoming buffer is returned
 * as a single clone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.Preprocessing
{
    [Serializable]
    [DataContract]
    public class CropNoneProcessor : CropProcessor
    {
        /// <summary>
        /// Nothing is cropped, so there is no maximum crop size.
        /// </summary>
        public override Size? MaxAreaCropSize => null;

        public CropNoneProcessor() : base(CropType.None)
        {
        }

        public override IList<ProcessingImageBuffer> Process(IImage originalImage, ProcessingImageBuffer imageBuffer)
        {
            if (originalImage == null)
            {
                throw new ArgumentNullException(nameof(originalImage));
            }

            if (imageBuffer == null)
            {
                throw new ArgumentNullException(nameof(imageBuffer));
            }

            try
            {
                LogManager.Logger.Debug("開始無裁切預處理...");
                // The result always holds exactly one buffer, produced by imageBuffer.Clone().
                return new List<ProcessingImageBuffer>() { imageBuffer.Clone() };
            }
            catch (Exception ex)
            {
                // Failures from cloning are logged and rethrown.
                LogManager.Logger.Error("無裁切預處理錯誤", ex);
                throw;
            }
        }
    }
}
