/*
 * Configures a text-detection predictor that runs in a Python process through the base
 * PythonImagePredictor and turns that process's JSON replies into detector outputs. The
 * constructor fixes the GPU flag (which also sets the base Device), the language list and a
 * private copy of the correction map. PrepareInitializeParameters returns the GPU choice and
 * languages as a JSON string, and ParseOutputs decodes one UTF-8 JSON payload per original image
 * into text items with boxes. The nested DataContract classes define the JSON shapes for both
 * directions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.Core.Engine
{
    [DataContract]
    public class PythonImageTextDetector
        : PythonImagePredictor
    {
        /// <summary>
        /// Starts as true, but the constructor always assigns it again through UseGpu.
        /// </summary>
        private bool _useGpu = true;

        [DataMember(Name = "useGpu")]
        public bool UseGpu
        {
            get => _useGpu;
            // The setter switches Device to the GPU or CPU name constant along with the flag, so
            // the two agree whenever the flag is set through this property.
            private set
            {
                if (value)
                    Device = Text.PROCESSOR_GPU_DEVICE_NAME;
                else
                    Device = Text.PROCESSOR_CPU_DEVICE_NAME;
                _useGpu = value;
            }
        }

        /// <summary>
        /// Language codes handed to the Python side; after construction this is never null and
        /// defaults to "ja" and "en".
        /// </summary>
        [DataMember(Name = "languages")]
        public List<string> Languages
        {
            get;
            private set;
        }

        /// <summary>
        /// Map from recognized substrings to their replacements; null means results are passed
        /// through uncorrected.
        /// </summary>
        [DataMember(Name = "errorCorrections")]
        public Dictionary<string, string> ErrorCorrections
        {
            get;
            private set;
        }

        // --------------------------------------------------------------------------
        /// <summary>
        /// Python で実行する文字検出操作を初期化します。
        /// </summary>
        /// <param name="pythonPath">
        /// インタプリタが格納されているフォルダのパス。
        /// <para>
        /// パスは絶対パスでも相対パスでもかまいません。
        /// </para>
        /// </param>
        /// <param name="useGpu">
        /// GPU を使用するかどうか。
        /// </param>
        /// <param name="languages">
        /// サポートする言語。
        /// </param>
        /// <param name="errorCorrections">
        /// <c>キー</c> に検出された文字列を、変更する先の <c>値</c> を格納した辞書型のデータ。
        /// <para>
        /// 文字検出術検出取得した文字列を置換します。
        /// <c>null</c> を指定すると置換処理をスキップします。
        /// </para>
        /// </param>
        /// <param name="servicePluginScriptPath">
        /// システム操作プラグインのパス。
        /// </param>
        /// <param name="serviceScriptPath">
        /// インスタンス保持・操作サービスのパス。
        /// </param>
        /// <exception cref="System.ArgumentException">
        /// パスの指定が無効です。
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// パスが <c>null</c>、もしくは <see cref="String.Empty"/>。
        /// </exception>
        public PythonImageTextDetector(string pythonPath, bool useGpu, IReadOnlyList<string> languages = null, IReadOnlyDictionary<string, string> errorCorrections = null, string servicePluginScriptPath = null, string serviceScriptPath = null)
            : base(ImagePredictorType.TextDetection, pythonPath, servicePluginScriptPath ?? Path.Combine(pythonPath, DefalutPluginScriptPath), serviceScriptPath)
        {
            // Assigned through the property so Device is updated too.
            UseGpu = useGpu;

            // ToList copies the caller's list, so later changes to the argument don't reach this
            // instance; only null gets the defaults, and an empty list is kept empty.
            Languages = languages?.ToList();
            if (Languages == null)
            {
                Languages = new List<string>();
                Languages.Add("ja");
                Languages.Add("en");
            }

            // Copies into a new dictionary owned by this instance; a null argument stays null,
            // which makes CorrectText return text unchanged.
            ErrorCorrections = errorCorrections?.Select(kvp => kvp).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        // --------------------------------------------------------------------------
        protected override string PrepareInitializeParameters(string runtimeLocation, string device = "")
        {
            // A non-empty device argument overrides the stored flag: it means GPU only if it
            // contains the GPU name constant, otherwise CPU; a null or empty device falls back to
            // UseGpu.
            bool useGpu;
            if (!string.IsNullOrEmpty(device))
            {
                if (device.Contains(Text.PROCESSOR_GPU_DEVICE_NAME))
                    useGpu = true;
                else
                    useGpu = false;
            }
            else
                useGpu = UseGpu;

            // The Languages list is passed by reference, not copied.
            var parameters = new InitialParameters()
            {
                UseGpu = useGpu
                , Languages = Languages
            };

            // The JSON keys are "useGpu" and "languages", taken from the DataMember names of
            // InitialParameters.
            return JsonSerializer.ToJsonString(parameters);
        }

        protected override List<IImagePredictorOutput> ParseOutputs(IReadOnlyList<byte[]> processOutputs, IReadOnlyList<IImage> originalImages, IReadOnlyList<IImage> preparedImages)
        {
            if (processOutputs == null)
                throw new ArgumentNullException(nameof(processOutputs));
            if (originalImages == null)
                throw new ArgumentNullException(nameof(originalImages));

            var result = new List<IImagePredictorOutput>();

            // The loop is driven by originalImages, pairing payload i with image i; processOutputs
            // needs at least as many entries, and any extra ones are ignored.
            for (int i = 0; i < originalImages.Count; i++)
            {
                // Each payload is UTF-8 JSON shaped like Output.
                var output = JsonSerializer.FromJsonString<Output>(Encoding.UTF8.GetString(processOutputs[i]));
                var items = new List<IImageTextDetectorOutputItem>();
                // The "items" array has to be present; an empty array gives an output with no
                // items.
                foreach (var item in output.Items)
                {
                    // The corrected text comes first and the raw recognized text second; the box
                    // uses x, y, width and height with no angle, and the probability is copied
                    // unchanged.
                    items.Add(new ImageTextDetectorOutputItem(TextDetectorUtils.CorrectText(item.Text, ErrorCorrections), item.Text, new BoundingBox() { Rect = new System.Drawing.Rectangle(item.X, item.Y, item.Width, item.Height) }, item.Probability));
                }
                // One output per original image is added even when no text was found, so the
                // result count equals originalImages.Count.
                result.Add(new ImageTextDetectorOutput(originalImages[i], items));
            }

            return result;
        }

        // --------------------------------------------------------------------------
        public static readonly string DefalutPluginScriptPath = Path.Combine(Text.CATEGORY_TEXT_DETECTION, Text.PREDICTOR_CRAFT);

        // ==========================================================================
        /// <summary>
        /// 初期化パラメータ。
        /// </summary>
        [DataContract]
        class InitialParameters
        {
            [DataMember(Name = "useGpu")]
            public bool UseGpu
            {
                get;
                set;
            }

            [DataMember(Name = "languages")]
            public List<string> Languages
            {
                get;
                set;
            }
        }

        /// <summary>
        /// 出力データ。
        /// </summary>
        [DataContract]
        class Output
        {
            /// <summary>
            /// List of detections in one image's reply.
            /// </summary>
            [DataMember(Name = "items")]
            public List<OutputItem> Items
            {
                get;
                set;
            }
        }

        /// <summary>
        /// 出力データ。
        /// </summary>
        [DataContract]
        class OutputItem
        {
            [DataMember(Name = "x")]
            public int X
            {
                get;
                set;
            }

            [DataMember(Name = "y")]
            public int Y
            {
                get;
                set;
            }

            [DataMember(Name = "width")]
            public int Width
            {
                get;
                set;
            }

            [DataMember(Name = "height")]
            public int Height
            {
                get;
                set;
            }

            [DataMember(Name = "text")]
            public string Text
            {
                get;
                set;
            }

            /// <summary>
            /// Passed straight to the output item's score.
            /// </summary>
            [DataMember(Name = "probability")]
            public double Probability
            {
                get;
                set;
            }
        }
    }
}
