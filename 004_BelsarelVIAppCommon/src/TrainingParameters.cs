/*
 * Holds the training hyperparameters, augmentation ranges and device choice for a run, each
 * defaulting from a matching static Default value, and serializes them as a data contract. A new
 * instance trains with batch 2, learning rate 0.0001, 3 channels and 1000 epochs, with both flips
 * on, rotation and noise at 0, and Version 0.3. The device is kept only as the string
 * TrainingDeviceName; TrainingDeviceType and TrainingDeviceIndex are parsed from it on each read
 * and are not serialized. DefaultBatchSize is also the count under key "0" that
 * TrainingInformation requires for anomaly detection.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// 学習に関するパラメーターを表します。
    /// </summary>
    [Serializable, DataContract]
    public class TrainingParameters
    {
        /// <summary>
        /// 既定のバッチの大きさを表します。
        /// </summary>
        public static readonly int DefaultBatchSize = 2;
        /// <summary>
        /// 既定の学習率を表します。
        /// </summary>
        public static readonly double DefaultLearningRate = 0.0001;
        /// <summary>
        /// 既定の画像チャンネル数を表します。
        /// </summary>
        public static readonly int DefaultImageChannel = 3;
        /// <summary>
        /// 学習の既知の値を表します。
        /// </summary>
        public static readonly int DefaultEpoch = 1000;
        /// <summary>
        /// 異常検知タスクの学習の既知の値を表します。
        /// </summary>
        public static readonly int DefaultAnomalyDetectionEpoch = 1;
        /// <summary>
        /// 学習に使用する切出しの既知の値を表します。
        /// </summary>
        public static readonly Size DefaultDetectCropSize = new Size(256, 256);
        /// <summary>
        /// Rotationの既知の値を表します。
        /// </summary>
        public static readonly double DefaultRotation = 0d;
        /// <summary>
        /// Contrastの既知の値を表します。
        /// </summary>
        public static readonly double DefaultContrast = 8d;
        /// <summary>
        /// Brightnessの既知の値を表します。
        /// </summary>
        public static readonly double DefaultBrightness = 8d;
        /// <summary>
        /// HorizontalFlipの既知の値を表します。
        /// </summary>
        public static readonly bool DefaultHorizontalFlip = true;
        /// <summary>
        /// VerticalFlipの既知の値を表します。
        /// </summary>
        public static readonly bool DefaultVerticalFlip = true;
        /// <summary>
        /// Noiseの既知の値を表します。
        /// </summary>
        public static readonly double DefaultNoise = 0d;
        /// <summary>
        /// Scaleの既知の値を表します。
        /// </summary>
        public static readonly double DefaultScale = 5d;
        /// <summary>
        /// Distortionの既知の値を表します。
        /// </summary>
        public static readonly double DefaultDistortion = 5d;
        /// <summary>
        /// 学習処理のバッチの大きさを取得または設定します。
        /// </summary>
        [DataMember(Name = "batchSize")]
        public int BatchSize { get; set; } = DefaultBatchSize;
        /// <summary>
        /// 学習率を取得または設定します。
        /// </summary>
        [DataMember(Name = "learningRate")]
        public double LearningRate { get; set; } = DefaultLearningRate;
        /// <summary>
        /// 学習処理に使用するデバイスの名前を取得または設定します。
        /// </summary>
        [DataMember(Name = "trainingDeviceName")]
        public string TrainingDeviceName { get; set; }
        /// <summary>
        /// 入力する画像のチャンネル数
        /// </summary>
        [DataMember(Name = "imageChannel")]
        public int ImageChannel { get; set; } = DefaultImageChannel;
        /// <summary>
        /// エポックを取得または設定します。
        /// </summary>
        [DataMember(Name = "epoch")]
        public int Epoch { get; set; } = DefaultEpoch;

        /// <summary>
        /// 学習処理に使用するデバイスの種類を取得します。
        /// </summary>
        [IgnoreDataMember]
        public DeviceType TrainingDeviceType
        {
            // Derived on each read from TrainingDeviceName, so changing the name changes the type
            // at once.
            get
            {
                // DeviceType.GPU.ToString() yields "GPU", so any name containing that text
                // anywhere counts as GPU. A null name gives null, which is not true, and falls to
                // CPU.
                if (TrainingDeviceName?.Contains(DeviceType.GPU.ToString()) == true)
                    return DeviceType.GPU;
                // Every name without "GPU", including null or empty, is treated as CPU.
                return DeviceType.CPU;
            }
        }
        /// <summary>
        /// 学習処理に使用する検出演算処理で使用する切出しのサイズを取得または設定します。
        /// </summary>
        [DataMember(Name = "detectCropSize")]
        public Size DetectCropSize { get; set; } = DefaultDetectCropSize;
        /// <summary>
        /// 訓練データセットの最大回転角度
        /// </summary>
        [DataMember(Name = "rotation")]
        public double Rotation { get; set; } = DefaultRotation;
        /// <summary>
        /// 訓練データセットのコントラスト補正倍率
        /// </summary>
        [DataMember(Name = "contrast")]
        public double Contrast { get; set; } = DefaultContrast;
        /// <summary>
        /// 訓練データセットの輝度補正倍率
        /// </summary>
        [DataMember(Name = "brightness")]
        public double Brightness { get; set; } = DefaultBrightness;
        /// <summary>
        /// 訓練データセットの水平反転 ON/OFF
        /// </summary>
        [DataMember(Name = "horizontalFlip")]
        public bool HorizontalFlip { get; set; } = DefaultHorizontalFlip;
        /// <summary>
        /// 訓練データセットの垂直反転 ON/OFF
        /// </summary>
        [DataMember(Name = "verticalFlip")]
        public bool VerticalFlip { get; set; } = DefaultVerticalFlip;
        /// <summary>
        /// 訓練データセットの最大ノイズ
        /// </summary>
        [DataMember(Name = "noise")]
        public double Noise { get; set; } = DefaultNoise;
        /// <summary>
        /// 訓練データセットの最大拡大率
        /// </summary>
        [DataMember(Name = "scale")]
        public double Scale { get; set; } = DefaultScale;
        /// <summary>
        /// 検出切り出し時に画像が歪む訓練データセットの最大ひずみ
        /// </summary>
        [DataMember(Name = "distortion")]
        public double Distortion { get; set; } = DefaultDistortion;
        /// <summary>
        /// 学習の自動停止を使用するか
        /// </summary>
        [DataMember(Name = "useAutoStop")]
        public bool UseAutoStop { get; set; }
        /// <summary>
        /// 特徴抽出時に事前学習を使用するか
        /// </summary>
        [DataMember(Name = "isPretrain")]
        public bool IsPretrain { get; set; } = true;
        /// <summary>
        /// 過検出付きの検出切り出し学習を行うか
        /// </summary>
        [DataMember(Name = "isContainsOverDetectBlob")]
        public bool IsContainsOverDetectBlob { get; set; } = true;
        /// <summary>
        /// 自動画像分割 ON/OFF
        /// </summary>
        [DataMember(Name = "useAutoImageSplit")]
        public bool UseAutoImageSplit { get; set; } = true;
        /// <summary>
        /// Sets IsContainsOverDetectBlob to true before members are read. A payload that lacks
        /// isContainsOverDetectBlob then ends up true, like a newly constructed instance, instead
        /// of false when data-contract deserialization skips the initializers.
        /// </summary>
        [OnDeserializingAttribute]
        private void OnDeserializing(StreamingContext sct)
            => IsContainsOverDetectBlob = true;

        /// <summary>
        /// 画像分割 ON/OFF
        /// </summary>
        [DataMember(Name = "isImageSplit")]
        public bool IsImageSplit { get; set; }

        /// <summary>
        /// 学習処理に使用するデバイスの識別子を取得します。
        /// </summary>
        [IgnoreDataMember]
        public int TrainingDeviceIndex
        {
            // Goes through TrainingDeviceType, so the GPU test and the parse below always work on
            // the same name string.
            get
            {
                // Removes "GPU:" and parses what remains as an integer, so "GPU:1" gives 1. A GPU
                // name not in that form, such as "GPU" alone or "GPU:1 (x)", makes int.Parse throw
                // FormatException.
                if (TrainingDeviceType == DeviceType.GPU)
                    return int.Parse(TrainingDeviceName.Replace(DeviceType.GPU.ToString() + ":", ""), CultureInfo.CurrentCulture);
                // CPU devices always report index 0.
                return 0;
            }
        }
        /// <summary>
        /// TrainingParametersのバージョンを取得又は設定します。
        /// </summary>
        [DataMember(Name = "version")]
        public double Version { get; set; } = 0.3;
    }
}
