using Belsarel.VI.Core.Logging;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// OpenVINOのIRモデルで画像を分類します。推論は<see cref="ImageClassifier"/>が行います。
    /// </summary>
    [DataContract]
    [Serializable]
    public class OpenVinoImageClassifier : ImageClassifier
    {
        [DataMember(Name = "modelFilePath")]
        public string ModelFilePath { get; set; }

        public OpenVinoImageClassifier() : base()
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
                LogManager.Logger.Information("OpenVinoImageClassifier_Load Start.");

                NativeClassifier = OpenVinoClassifierNative.OpenVinoImageClassifier_Load(
                    Path.Combine(runtimeLocation, ModelFilePath), OutputClassNames.Count, string.IsNullOrEmpty(device) ? Device : device);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("OpenVinoImageClassifier_Load Error.", ex);
                throw;
            }
        }

        private static class OpenVinoClassifierNative
        {
            [DllImport("Belsarel.VI.Core.Engine.Native", EntryPoint = "OpenVinoImageClassifier_Load", CharSet = CharSet.Ansi,
                BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr OpenVinoImageClassifier_Load(
                [MarshalAs(UnmanagedType.LPStr)] string p0, int p1,
                [MarshalAs(UnmanagedType.LPStr)] string p2 = "");
        }
    }
}
