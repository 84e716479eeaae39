/*
 * Segmentation backend that loads a model file through the native engine into NativeSegmenter and
 * sizes prediction tiles from usable memory, keeping tile sides at multiples of 32.
 */
using Belsarel.VI.Core.Logging;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Engine
{
    [DataContract]
    [Serializable]
    public class LibTorchImageSegmenter : ImageSegmenter
    {
        /// <summary>
        /// Tile side used when no usable-memory value is set, and the side that a memory value of
        /// 10000 maps to.
        /// </summary>
        private const int DefaultpPredictableSize = 2048;

        private const int DefaultpPredictableSizeMemory = 10000;

        private const int ModelInputSizeMultiple = 32;

        [DataMember(Name = "modelFilePath")]
        public string ModelFilePath { get; set; }

        [DataMember(Name = "halfPrecision")]
        public bool HalfPrecision { get; set; }

        /// <summary>
        /// Scales the tile side linearly with UsableMemory, then rounds down to a multiple of 32:
        /// 5000 gives 1024; 7000 gives 1433.6, truncated to 1433, then 1408.
        /// </summary>
        protected override int GetPredictableSize()
        {
            if (UsableMemory != null)
            {
                double memoryRatio = UsableMemory.Value / (double)DefaultpPredictableSizeMemory;
                return (int)(DefaultpPredictableSize * memoryRatio) / ModelInputSizeMultiple
                        * ModelInputSizeMultiple;
            }
            else
                return DefaultpPredictableSize;
        }

        public LibTorchImageSegmenter() : base()
        {
        }

        /// <summary>
        /// Same loading rules as the classifier: path joined to runtimeLocation, class count from
        /// OutputClassNames, empty device replaced by Device; the returned handle is what Predict
        /// checks for.
        /// </summary>
        public override void Load(string runtimeLocation, string device = "", string pythonPath = null)
        {
            try
            {
                LogManager.Logger.Information("LibTorchImageSegmenter_Load Start.");

                NativeSegmenter = LibTorchSegmenterNative.LibTorchImageSegmenter_Load(
                    Path.Combine(runtimeLocation, ModelFilePath), HalfPrecision, OutputClassNames.Count, string.IsNullOrEmpty(device) ? Device : device);

            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("LibTorchImageSegmenter_Load Error.", ex);
                throw;
            }
            return;
        }

        private static class LibTorchSegmenterNative
        {
            /// <summary>
            /// ANSI marshalling with best fit off, so path characters that cannot be mapped throw
            /// rather than being substituted.
            /// </summary>
            [DllImport("Belsarel.VI.Core.Engine.Native", EntryPoint = "LibTorchImageSegmenter_Load", CharSet = CharSet.Ansi,
                BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr LibTorchImageSegmenter_Load(
                [MarshalAs(UnmanagedType.LPStr)]string p0, bool p1, int p2,
                [MarshalAs(UnmanagedType.LPStr)]string p3 = "");
        }
    }
}
