using Belsarel.VI.Core.Serialization;
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// 学習環境のパラメータ
    /// 学習時に学習プロセスに渡す。
    /// </summary>
    [Serializable]
    [DataContract]
    public class TrainingParametersPython
    {
        /// <summary>
        /// [パス系] 学習を止めるためのパルスファイルパス
        /// </summary>
        [DataMember(Name = "pulse_path")]
        public string StopPulseFilePath { get; set; }

        /// <summary>
        /// [バージョン管理系] 学習設定ファイルのバージョン
        /// 学習時はTrainingParameterのバージョンを設定しているもよう。
        /// </summary>
        [DataMember(Name = "training_parameter_version")]
        public double TrainingParameterVersion { get; set; }

        /// <summary>
        /// [推定タスク系] 学習を行う推定タスクの名前（TaskTypeのname）
        /// </summary>
        [DataMember(Name = "task")]
        public string TaskTypeName { get; set; }

        /// <summary>
        /// [モデル依存系] 学習を行うモデル名
        /// </summary>
        [DataMember(Name = "model")]
        public string ModelName { get; set; }

        /// <summary>
        /// [画像系] 画像のチャネルは 1 または 3 (Gray or RGB)
        /// </summary>
        [DataMember(Name = "image_channel")]
        public int ImageChannel { get; set; }

        /// <summary>
        /// [モデル依存系] モデルへの入力画像のサイズ / 画像切り取りのサイズ
        /// </summary>
        [DataMember(Name = "crop_image_size_w")]
        public int CropSizeWidth { get; set; }

        /// <summary>
        /// [モデル依存系] モデルへの入力画像のサイズ / 画像切り取りのサイズ
        /// </summary>
        [DataMember(Name = "crop_image_size_h")]
        public int CropSizeHeight { get; set; }

        /// <summary>
        /// [学習系] 学習バッチ数
        /// </summary>
        [DataMember(Name = "batch_size")]
        public int BatchSize { get; set; }

        /// <summary>
        /// [学習系] 学習率
        /// </summary>
        [DataMember(Name = "lr")]
        public double LearningRate { get; set; }

        /// <summary>
        /// [学習系] 学習反復回数
        /// </summary>
        [DataMember(Name = "epochs")]
        public int Epoch { get; set; }

        /// <summary>
        /// [学習環境系] 学習に使用するデバイスのID名 cpu:0, 1 / gpu:0 ...
        /// </summary>
        [DataMember(Name = "device_id")]
        public string DeviceID { get; set; }

        /// <summary>
        /// [出力系] 学習した重みを出力するパス
        /// </summary>
        [DataMember(Name = "output_train_weight_filepath")]
        public string WeightFileSavePath { get; set; }

        /// <summary>
        /// [出力系] 学習中に現在の重みを出力するパス
        /// </summary>
        [DataMember(Name = "output_train_currentweight_filepath")]
        public string CurrentWeightFileSavePath { get; set; }

        /// <summary>
        /// [出力系] loss関数の値の出力ファイルパス
        /// </summary>
        [DataMember(Name = "output_loss_filepath")]
        public string LossFileSavePath { get; set; }

        /// <summary>
        /// [訓練データ系] 訓練データを含んだファイルのパス
        /// </summary>
        [DataMember(Name = "trainlist_path")]
        public string TrainDataFilePath { get; set; }

        /// <summary>
        /// [標準切り出し画像の訓練データ系] 標準切り出し画像の訓練データを含んだファイルのパス
        /// </summary>
        [DataMember(Name = "trainzoomlist_path")]
        public string CropTrainDataFilePath { get; set; }

        /// <summary>
        /// [訓練データ系] 学習時の検証データを含んだファイルのパス
        /// </summary>
        [DataMember(Name = "validationlist_path")]
        public string ValidationDataFilePath { get; set; }

        /// <summary>
        /// [学習方針系] 訓練済みファイルのパス
        /// </summary>
        [DataMember(Name = "pretrain_load_weightspath")]
        public string PretrainFilePath { get; set; } = "";

        /// <summary>
        /// [学習方針系] 事前学習済みフラグ
        /// </summary>
        [DataMember(Name = "pretrain_load")]
        public bool IsPretrain { get; set; }

        /// <summary>
        /// [データ拡張系] 画像回転（度）
        /// </summary>
        [DataMember(Name = "aug_rotation")]
        public double AugmentationRotation { get; set; }

        /// <summary>
        /// [データ拡張系] コントラスト
        /// </summary>
        [DataMember(Name = "aug_contrast")]
        public double AugmentationContrast { get; set; }

        /// <summary>
        /// [データ拡張系] 歪曲
        /// </summary>
        [DataMember(Name = "aug_distortion")]
        public double AugmentationDistortion { get; set; }

        /// <summary>
        /// [データ拡張系] 反転 (水平)
        /// </summary>
        [DataMember(Name = "aug_h_flip")]
        public bool AugmentationHorizontalFlip { get; set; }

        /// <summary>
        /// [データ拡張系] 反転 (垂直)
        /// </summary>
        [DataMember(Name = "aug_v_flip")]
        public bool AugmentationVerticalFlip { get; set; }

        /// <summary>
        /// [データ拡張系] サイズの拡大縮小
        /// </summary>
        [DataMember(Name = "aug_scale")]
        public double AugmentationScale { get; set; }

        /// <summary>
        /// [データ拡張系] ノイズ
        /// </summary>
        [DataMember(Name = "aug_noise")]
        public double AugmentationNoise { get; set; }

        /// <summary>
        /// [データ拡張系] 明るさ
        /// </summary>
        [DataMember(Name = "aug_brightness")]
        public double AugmentationBrightness { get; set; }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="taskData">設定を取り出すタスク</param>
        /// <param name="stopPulseFilePath">訓練を止めるために作るパルス (stopファイル) のファイルパス</param>
        /// <param name="weightFileSavePath">学習した重みを出力するパス</param>
        /// <param name="currentWeightFileSavePath">学習中に現在の重みを出力するパス</param>
        /// <param name="lossFileSavePath">学習中のlossを出力するパス</param>
        /// <param name="trainDataFilePath">訓練データを含んだファイルのパス (訓練データ作成時に、タスクディレクトリに作られる画像を含んだテキストファイル)</param>
        /// <param name="cropTrainDataFilePath">標準切り出し画像の訓練データを含んだファイルのパス</param>
        /// <param name="validationDataFilePath">学習時の検証データを含んだファイルのパス</param>
        /// <param name="pretrainFilePath">訓練済みファイルのパス (事前学習をするとき読む重みファイルのパス)</param>
        public TrainingParametersPython(TaskData taskData, string stopPulseFilePath, string weightFileSavePath, string currentWeightFileSavePath, string lossFileSavePath,
            string trainDataFilePath, string cropTrainDataFilePath, string validationDataFilePath, string pretrainFilePath)
        {
            // Every later step reads from taskData, so a null task is rejected before any field is
            // set.
            if (taskData == null) throw new ArgumentNullException("適応するタスクデータがnullです");
            StopPulseFilePath = stopPulseFilePath;
            // The JSON records the version of the task's own training parameters, so the training
            // process can tell which settings format produced the file.
            TrainingParameterVersion = taskData.TrainingParameters.Version;

            // These are the "task" and "model" names the training process receives. Anomaly
            // detection is spelled "Anomaly_Detection" and uses a different model. A task type not
            // listed here leaves both fields null.
            switch (taskData.TaskType)
            {
                case TaskType.Classification:
                    TaskTypeName = "Classification";
                    ModelName = "dsresnet";
                    break;
                case TaskType.Segmentation:
                    TaskTypeName = "Segmentation";
                    ModelName = "dsresnet";
                    break;
                case TaskType.Detection:
                    TaskTypeName = "Detection";
                    ModelName = "dsresnet";
                    break;
                case TaskType.AnomalyDetection:
                    TaskTypeName = "Anomaly_Detection";
                    ModelName = "patchcore";
                    break;
            }

            // Every task type takes its input size from DetectCropSize.
            CropSizeWidth = taskData.TrainingParameters.DetectCropSize.Width;
            CropSizeHeight = taskData.TrainingParameters.DetectCropSize.Height;
            BatchSize = taskData.TrainingParameters.BatchSize;
            ImageChannel = taskData.TrainingParameters.ImageChannel;
            LearningRate = taskData.TrainingParameters.LearningRate;
            Epoch = taskData.TrainingParameters.Epoch;
            // The device name is lower-cased, so "GPU:0" is written as "gpu:0". A null
            // TrainingDeviceName is written as "cpu".
            DeviceID = (taskData.TrainingParameters.TrainingDeviceName ?? "cpu").ToLower();
            WeightFileSavePath = weightFileSavePath;
            CurrentWeightFileSavePath = currentWeightFileSavePath;
            LossFileSavePath = lossFileSavePath;
            TrainDataFilePath = trainDataFilePath;
            CropTrainDataFilePath = cropTrainDataFilePath;
            ValidationDataFilePath = validationDataFilePath;
            // This is set to true whatever pretrainFilePath holds, including null.
            IsPretrain = true; // 事前学習を常に行う
            // Only this path has backslashes turned into slashes, so "C:\w\a.pth" becomes
            // "C:/w/a.pth". A null argument stays null and replaces the "" initializer.
            PretrainFilePath = pretrainFilePath?.Replace("\\", "/"); // C#パスを変換

            // Rotation is passed on in degrees, unscaled, unlike the percentage settings below.
            AugmentationRotation = taskData.TrainingParameters.Rotation;

            // Percentage settings are divided by 100.0 to give a fraction, so 20 becomes 0.2. The
            // 100.0 keeps the division in floating point.
            AugmentationContrast = taskData.TrainingParameters.Contrast / 100.0;

            AugmentationDistortion = taskData.TrainingParameters.Distortion / 100.0;

            AugmentationHorizontalFlip = taskData.TrainingParameters.HorizontalFlip;

            AugmentationVerticalFlip = taskData.TrainingParameters.VerticalFlip;

            AugmentationScale = taskData.TrainingParameters.Scale / 100.0;

            AugmentationNoise = taskData.TrainingParameters.Noise / 100.0;

            AugmentationBrightness = taskData.TrainingParameters.Brightness / 100.0;
        }

        /// <summary>
        /// The directory is created first so that writing into a new task folder does not fail.
        /// filePath must contain a directory part, because CreateDirectory rejects the empty or
        /// null result of GetDirectoryName. The JSON keys come from the DataMember names, not the
        /// property names.
        /// </summary>
        public void SaveJson(string filePath)
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
            AtomicJsonSerializer.Serialize(this, filePath);
        }
    }
}
