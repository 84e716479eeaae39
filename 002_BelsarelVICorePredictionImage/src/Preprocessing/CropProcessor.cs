/*
 * Base for the crop preprocessors: each subclass fixes its CropType through the constructor and
 * supplies Process plus the largest crop size it can produce, or null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.Preprocessing
{
    [Serializable]
    [DataContract]
    public abstract class CropProcessor : ICropProcessor
    {
        /// <summary>
        /// Serialized so the stored data records which crop strategy it holds; the private setter
        /// leaves it to the constructor and deserialization.
        /// </summary>
        [DataMember(Name = "cropType")] public CropType CropType { get; private set; }

        protected CropProcessor(CropType cropType)
        {
            CropType = cropType;
        }

        /// <summary>
        /// 最大裁切範圍尺寸
        /// </summary>
        public abstract Size? MaxAreaCropSize { get; }

        public abstract IList<ProcessingImageBuffer> Process(IImage originalImage, ProcessingImageBuffer imageBuffer);
    }
}
