/*
 * Holds the settings for text detection: which model to run, whether to use the GPU, which
 * languages to detect and a table of error corrections, and round-trips them through data-contract
 * serialization. The English and Japanese flags are stored in private serialized fields. They are
 * read through properties whose setters refuse to clear the last selected language, and
 * TargetLanguages is rebuilt from those flags on each read. The constructor fixes TaskType and
 * picks a default TargetLanguage from the detector's available names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// テキスト検出処理に関するパラメーターを表します。
    /// </summary>
    [DataContract]
    public class TextDetectionProcessingParameters : IProcessingParameters
    {
        /// <summary>
        /// 学習で使用したタスクの種類を取得します。
        /// </summary>
        [DataMember(Name = "taskType")]
        public TaskType TaskType { get; private set; }

        /// <summary>
        /// 英語検出有無を取得または設定します。
        /// </summary>
        public bool DetectEnglish
        {
            get => _DetectEnglish;
            set
            {
                // TargetLanguages.Count is 1 when only one flag is on, so clearing either flag is
                // then ignored. For example, with both on, DetectEnglish = false succeeds because
                // the count is 2, and a later DetectJapanese = false is dropped, so one language
                // stays selected.
                if (value == false && TargetLanguages.Count == 1)
                    return;
                _DetectEnglish = value;
            }
        }

        /// <summary>
        /// 日本語検出有無を取得または設定します。
        /// </summary>
        public bool DetectJapanese
        {
            get => _DetectJapanese;
            set
            {
                if (value == false && TargetLanguages.Count == 1)
                    return;
                _DetectJapanese = value;
            }
        }
        /// <summary>
        /// 複数言語検出の対象言語を取得します。
        /// </summary>
        [IgnoreDataMember]
        public IReadOnlyList<string> TargetLanguages
        {
            get
            {
                // A fresh list is built on each read, English first. It can be empty only if both
                // fields were written directly, as deserialization does.
                List<string> tls = new();
                if (DetectEnglish)
                    tls.Add(LanguageName.English);
                if (DetectJapanese)
                    tls.Add(LanguageName.Japanese);
                return tls;
            }
        }
        /// <summary>
        /// 単一言語検出の対象言語を取得または設定します。
        /// </summary>
        [DataMember(Name = "targetLanguage")]
        public string TargetLanguage { get; set; }
        /// <summary>
        /// テキスト検出モデルの種別を取得または設定します。
        /// </summary>
        [DataMember(Name = "modelType")]
        public TextDetectionModelType ModelType { get; set; } = TextDetectionModelType.WindowsEmbedded;
        /// <summary>
        /// GPUを使用するか否かを示す値を取得または設定します。
        /// </summary>
        [DataMember(Name = "useGpu")]
        public bool UseGpu { get; set; } = true;
        /// <summary>
        /// The flags are serialized through these fields rather than the properties, so loading
        /// bypasses the one-language rule in the setters.
        /// </summary>
        [DataMember(Name = "detectEnglish")]
        private bool _DetectEnglish = true;
        [DataMember(Name = "detectJapanese")]
        private bool _DetectJapanese = true;
        /// <summary>
        /// エラー訂正文字列を取得または設定します。
        /// </summary>
        [DataMember(Name = "errorCorrections")]
        public Dictionary<string, string> ErrorCorrections { get; private set; } = new();
        /// <summary>
        /// <see cref="TextDetectionProcessingParameters"/>クラスのインスタンスを既定の値で初期化します。
        /// </summary>
        public TextDetectionProcessingParameters()
        {
            TaskType = TaskType.TextDetection;

            // If the detector reports no languages, TargetLanguage stays null.
            if (WindowsTextDetector.AvailableLanguageNames.Any())
                TargetLanguage = WindowsTextDetector.AvailableLanguageNames[0];
        }
        /// <summary>
        /// Gives ErrorCorrections an empty dictionary before members are read, so a payload without
        /// errorCorrections yields an empty table instead of null.
        /// </summary>
        [OnDeserializingAttribute]
        private void OnDeserializing(StreamingContext sct)
            => ErrorCorrections = new();
    }
}
