/*
 * Loads a classification model file through the native engine and stores the returned handle in
 * NativeClassifier for the inherited prediction code.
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
    public class LibTorchImageClassifier : ImageClassifier
    {
        [DataMember(Name = "modelFilePath")]
        public string ModelFilePath { get; set; }

        [DataMember(Name = "halfPrecision")]
        public bool HalfPrecision { get; set; }

        public LibTorchImageClassifier() : base()
        {
        }

        /// <summary>
        /// The model path is joined to runtimeLocation, the class count comes from
        /// OutputClassNames, and an empty or null device falls back to the Device property;
        /// pythonPath is not used. Errors are logged and rethrown unchanged.
        /// </summary>
        public override void Load(string runtimeLocation, string device = "", string pythonPath = null)
        {
            try
            {
                LogManager.Logger.Information("LibTorchImageClassifier_Load Start.");

                NativeClassifier = LibTorchClassifierNative.LibTorchImageClassifier_Load(
                    Path.Combine(runtimeLocation, ModelFilePath), HalfPrecision, OutputClassNames.Count, string.IsNullOrEmpty(device) ? Device : device);

            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("LibTorchImageClassifier_Load Error.", ex);
                throw;
            }
            return;
        }

        private static class LibTorchClassifierNative
        {
            /// <summary>
            /// Strings are passed as ANSI; with best-fit mapping off and ThrowOnUnmappableChar on,
            /// a path character with no ANSI equivalent throws during marshalling instead of being
            /// replaced.
            /// </summary>
            [DllImport("Belsarel.VI.Core.Engine.Native", EntryPoint = "LibTorchImageClassifier_Load",
                BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr LibTorchImageClassifier_Load(
                [MarshalAs(UnmanagedType.LPStr)]string p0, bool p1, int p2,
                [MarshalAs(UnmanagedType.LPStr)]string p3 = "");
        }
    }
}
