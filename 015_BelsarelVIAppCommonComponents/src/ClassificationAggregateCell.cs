using System;
using System.Collections.Generic;
using System.IO;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Aggregate cell of an annotation class and a prediction class.
    /// </summary>
    public class ClassificationAggregateCell
    {
        /// <summary>
        /// 判定名表示。
        /// </summary>
        public string Name => GetName(this.AnnotationClassName, this.PredictionClassName);

        /// <summary>
        /// 注釈クラス名,推論クラス名。
        /// 判定名表示。
        /// </summary>
        public static string GetName(string annotationClassName, string predictionClassName)
        {
            // A null annotation marks an unknown region, which is named by its prediction alone.
            // (null, "B") gives "B", and ("A", "B") gives "A : B".
            if (annotationClassName is null)
            {
                return predictionClassName;
            }
            else
            {
                return annotationClassName + " : " + predictionClassName;
            }
        }

        /// <summary>
        /// アノテーションクラスがNullならば未知の文字と判定
        /// </summary>
        public bool IsUnknowun
        {
            get
            {
                if(this.AnnotationClassName is null)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsMisjudgment
        {
            get
            {
                // Unknown regions always count as misjudged. Otherwise the names are compared with
                // ordinal, case-sensitive equality, so a null prediction against a real annotation
                // is also misjudged.
                switch (this.AnnotationClassName)
                {
                    case null:
                        return true;
                    default:
                        if (this.AnnotationClassName == this.PredictionClassName)
                        {
                            return false;
                        }
                        return true;
                }
            }
        }

        /// <summary>
        /// Annotation class or null.
        /// アノテーションクラスまたはnull。
        /// </summary>
        public string AnnotationClassName { get; private set; }

        /// <summary>
        /// Prediction class name.
        /// 文字クラス名称。
        /// </summary>
        public string PredictionClassName { get; private set; }

        /// <summary>
        /// Annotation class index.
        /// アノテーションクラスのインデックス
        /// </summary>
        public int AnnotationIndex { get; private set; } = -1;

        /// <summary>
        /// Table row.
        /// テーブルの行
        /// </summary>
        public int Row { get; private set; } = -1;

        /// <summary>
        /// Table column.
        /// テーブルの列
        /// </summary>
        public int Column { get; private set; } = -1;

        /// <summary>
        /// Total count for this classification aggregate.
        /// この分類集計の合計数
        /// </summary>
        public int Count => this.DatasetImageRegions.Count;

        /// <summary>
        /// ROI群を画像パスディクショナリ単位で取得。
        /// キーは拡張子を含まない画像ファイルの名前
        /// </summary>
        /// <returns></returns>
        public IDictionary<string,IList<Belsarel.VI.Core.Data.IBoundingBox>> GetROIParameters()
        {
            // Count is the number of regions, not boxes, so the result can hold more or fewer
            // boxes than Count.
            var result = new Dictionary<string, IList<Belsarel.VI.Core.Data.IBoundingBox>>();
            foreach (DatasetImageRegion datasetImageRegion in this.DatasetImageRegions)
            {
                // Keys drop the folder and the extension, so same-named images in different
                // folders share one list.
                var imageName = Path.GetFileNameWithoutExtension(datasetImageRegion.ImagePath);
                // The key is added before the data checks, so an image whose region lacks
                // classification data still appears with an empty list.
                if (!result.ContainsKey(imageName))
                {
                    result.Add(imageName, new List<Belsarel.VI.Core.Data.IBoundingBox>());
                }

                var annotationData = datasetImageRegion.AnnotationData as ClassificationAnnotationData;
                if(annotationData is null)
                {
                    continue;
                }
                var predictionData = datasetImageRegion.PredictionData as ClassificationPredictionData;
                if (predictionData is null)
                {
                    continue;
                }

                // Is this region has same annotation class?
                // 同じアノテーションクラスを持つこの領域はありますか？
                foreach (var item in annotationData.Classes)
                {
                    // アノテーションクラスが同じ時
                    if(item.Value.ClassName == this.AnnotationClassName)
                    {
                        // 近傍最良クラス名
                        // Nearby Best Class Name
                        var nearestBestClassName = predictionData.GetNearestBestClassName(item.Key);

                        // A box is kept only when both its annotation class and its nearest
                        // predicted class match this cell. For the unknown cell, the annotation
                        // test matches only boxes whose class name is null.
                        if(!(nearestBestClassName is null) && this.PredictionClassName == nearestBestClassName)
                        {
                            // 取得
                            result[imageName].Add(item.Key);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// DatasetImageRegion Lists that are classified as this classification aggregate result.
        /// この分類集計結果と分類された DatasetImageRegion の一覧。
        /// </summary>
        public IList<DatasetImageRegion> DatasetImageRegions { get; private set; } = new List<DatasetImageRegion>();

        /// <summary>
        /// 予測結果とアノテーションクラスのデータグリッド用セル整形
        /// Cell formatting for data grids of annotation classes and prediction results
        /// </summary>
        /// <param name="classNames">クラス群</param>
        /// <param name="annotationClassName"></param>
        /// <param name="predictionClassName"></param>
        /// <returns></returns>
        public static ClassificationAggregateCell CreateClassificationAggregate(IList<string> classNames, string annotationClassName, string predictionClassName)
        {
            //クラス群がNullならば
            if (classNames is null)
            {
                throw new ArgumentNullException(nameof(classNames));
            }

            var result = new ClassificationAggregateCell();
            result.AnnotationClassName = annotationClassName;
            result.PredictionClassName = predictionClassName;

            // A null annotation goes to the row after the last class. With classes A and B that is
            // row 2, and AnnotationIndex stays -1.
            switch (annotationClassName)
            {
                //アノテーションクラスがnullならば
                case null: //Unknown char.
                    //行数確定
                    result.Row = classNames.Count;
                    break;
                // IndexOf returns -1 for a name not in the list, which leaves Row and
                // AnnotationIndex at -1.
                default:
                    //行数確定処理
                    result.Row = classNames.IndexOf(annotationClassName);
                    result.AnnotationIndex = classNames.IndexOf(annotationClassName);
                    break;
            }
            //列数確定
            result.Column = classNames.IndexOf(predictionClassName);

            // Column is -1 when the prediction name is not in the list. That includes a null
            // prediction, unless the list holds null.
            return result;
        }
    }
}
