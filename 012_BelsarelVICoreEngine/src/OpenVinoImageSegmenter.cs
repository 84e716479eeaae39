using Belsarel.VI.Core.Logging;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// OpenVINOのIRモデルで画像をセグメンテーションします。推論とタイル分割は<see cref="ImageSegmenter"/>が行います。
    /// </summary>
    [DataContract]
    [Serializable]
    public class OpenVinoImageSegmenter : ImageSegmenter
    {
        [DataMember(Name = "modelFilePath")]
        public string ModelFilePath { get; set; }

        public OpenVinoImageSegmenter() : base()
        {
        }

        /// <summary>
        /// A relative ModelFilePath is resolved against runtimeLocation, and an empty device falls
        /// back to the Device property. OutputClassNames must be set first.
        /// </summary>
        public override void Load(string runtimeLocation, string device = "", string pythonPath = null)
        {
            try
            {
                LogManager.Logger.Information("OpenVinoImageSegmenter_Load Start.");

                NativeSegmenter = OpenVinoSegmenterNative.OpenVinoImageSegmenter_Load(
                    Path.Combine(runtimeLocation, ModelFilePath), OutputClassNames.Count, string.IsNullOrEmpty(device) ? Device : device);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("OpenVinoImageSegmenter_Load Error.", ex);
                throw;
            }
        }

        private static class OpenVinoSegmenterNative
        {
            [DllImport("Belsarel.VI.Core.Engine.Native", EntryPoint = "OpenVinoImageSegmenter_Load", CharSet = CharSet.Ansi,
                BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr OpenVinoImageSegmenter_Load(
                [MarshalAs(UnmanagedType.LPStr)] string p0, int p1,
                [MarshalAs(UnmanagedType.LPStr)] string p2 = "");
        }
    }
}
