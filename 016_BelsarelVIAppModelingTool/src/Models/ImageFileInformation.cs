/*
 * Defines the data-contract record for an image set and writes it to a JSON file.
 * ImageFileInformation holds task-level settings: task name and type, class information,
 * training-data key and value strings, and two integer thresholds for binarizing inference results
 * and for minimum area. It also holds a list of ImageFilePathData entries, one per image, each
 * with original, score-map and annotation image paths, a training flag, inference time, group
 * tags, prediction results and scores, and segmentation annotation status. The DataMember Name
 * strings set the stored keys, so C# properties can be renamed freely, but editing a Name string
 * changes the file format. Images starts as an empty list, while the per-image list properties
 * have no initializer and stay null until assigned.
 */
using Belsarel.VI.Core.Data;
using Microsoft.CodeAnalysis;
using Microsoft.EntityFrameworkCore.Internal;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Belsarel.VI.App.Common;

namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// 画像のファイル情報
    /// </summary>
    [Serializable]
    [DataContract]
    public class ImageFileInformation
    {
        /// <summary>
        /// タスク名
        /// </summary>
        [DataMember(Name = @"taskName")]
        public string TaskName { get; set; }

        /// <summary>
        /// 画像の作成日時
        /// </summary>
        [DataMember(Name = @"createDate")]
        public DateTime CreateDate { get; set; } = DateTime.Now;

        /// <summary>
        /// 画像のリスト
        /// </summary>
        [DataMember(Name = @"images")]
        public IList<ImageFilePathData> Images { get; set;} = new List<ImageFilePathData>();

        /// <summary>
        /// 推論結果2値化の閾値
        /// </summary>
        [DataMember(Name = @"threshold")]
        public int Threshold { get; set; }

        /// <summary>
        /// 推論結果最小面積の閾値
        /// </summary>
        [DataMember(Name = @"minAreaThreshold")]
        public int minAreaThreshold { get; set; }

        /// <summary>
        /// タスク種別
        /// </summary>
        [DataMember(Name="taskType")]
        public string TaskType { get; set; }

        /// <summary>
        /// クラス情報
        /// </summary>
        [DataMember(Name = "classInfo")]
        public string ClassInfo { get; set; }
        /// <summary>
        /// 学習データ情報Key
        /// </summary>
        [DataMember(Name="trainingDataInformationsKey")]
        public string TrainingDataInformationsKey { get; set; }
        /// <summary>
        /// 学習データ情報Value
        /// </summary>
        [DataMember(Name="trainingDataInformationsValue")]
        public string TrainingDataInformationsValue { get; set; }


        /// <summary>
        /// アノテーション情報の保存
        /// </summary>
        /// <param name="savePath">保存先</param>
        public void Save(string savePath)
        {
            // Overwrites CreateDate with the local time just before writing, so the stored value
            // is the time of the last save rather than when the object was built. The in-memory
            // instance keeps this new value even if the write then fails.
            this.CreateDate = DateTime.Now;
            // Passes the whole instance, including every ImageFilePathData entry, to the
            // serializer with the caller's path. Save has no try block, so any exception from this
            // call reaches the caller.
            AtomicJsonSerializer.Serialize(this, savePath);
        }
    }


    /// <summary>
    /// 画像の各ファイルパス
    /// </summary>
    [Serializable]
    [DataContract]
    public class ImageFilePathData
    {
        /// <summary>
        /// オリジナル画像のファイルパス
        /// </summary>
        [DataMember(Name = @"originalImageFilePath")]
        public string OriginalImageFilePath { get; set; }

        /// <summary>
        /// 画像への注釈
        /// </summary>
        [DataMember(Name = "imageComment")]
        public string ImageComment { get; set; }

        /// <summary>
        /// スコアマップのファイルパス
        /// </summary>
        [DataMember(Name = @"scoreMapFilePath")]
        public string ScoreMapImageFilePath { get; set; }

        /// <summary>
        /// アノテーション画像のファイルパス
        /// </summary>
        [DataMember(Name = "annotationImageFilePath")]
        public string AnnotationImageFilePath { get; set; }
        /// <summary>
        /// 学習か
        /// </summary>
        [DataMember(Name = @"isTrain")]
        public bool IsTrain { get; set; }
        /// <summary>
        /// 推論時間
        /// </summary>
        [DataMember(Name=@"processingTime")]
        public double ProcessingTime { get; set; }

        /// <summary>
        /// 画像のグループ
        /// </summary>
        [DataMember(Name = "group")]
        public IList<string> Group { get; set; }
        /// <summary>
        /// アノテーション結果
        /// </summary>
        [DataMember(Name = "annotationClassification")]
        public string AnnotationClassification { get; set; }
        /// <summary>
        /// 推論結果
        /// </summary>
        [DataMember(Name = "predictionResult")]
        public IList<string> PredictionResult { get; set; }
        /// <summary>
        /// 推論スコア
        /// </summary>
        [DataMember(Name = "predictionScoreAllResult")]
        public IList<string> PredictionScoreAllResult { get; set; }
        /// <summary>
        /// セグメンテーションのアノテーション状態
        /// </summary>
        [DataMember(Name="segmentationAnnotationStatus")]
        public string SegmentationAnnotationStatus { get; set; }
    }
}
