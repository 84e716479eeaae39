/*
 * Exposes a core segmentation inspection item condition to the runtime layer as a live view.
 * Thresholds, area and count are read from and written straight into the wrapped core condition,
 * so setting them changes that shared object. The comparison operators are read-only and are
 * translated from the core operator types through ConvertComparisonOperator on every read. The
 * constructor rejects null, so no member needs to check for it.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class SegmentationInspectionItemCondition : TaskInspectionItemCondition, ISegmentationInspectionItemCondition
    {
        #region public プロパティ

        /// <summary>
        /// 下限しきい値
        /// </summary>
        public double LowerThreshold
        {
            get { return this.InnnerSegmentationInspectionItemCondition.LowerThreshold; }
            set { this.InnnerSegmentationInspectionItemCondition.LowerThreshold = value; }
        }

        /// <summary>
        /// 下限しきい値比較演算子
        /// </summary>
        public ComparisonOperator? LowerThresholdOperator
        {
            // A null core operator yields null, and any other value is converted, so an unset
            // lower bound stays distinct from every real operator.
            get
            {
                var lowerOperator = this.InnnerSegmentationInspectionItemCondition.LowerThresholdOperator;
                if (lowerOperator != null)
                {
                    var operatorValue = lowerOperator.GetValueOrDefault();
                    return operatorValue.ConvertComparisonOperator();
                }
                return null;
            }
        }

        /// <summary>
        /// 上限しきい値
        /// </summary>
        public double UpperThreshold
        {
            get { return this.InnnerSegmentationInspectionItemCondition.UpperThreshold; }
            set { this.InnnerSegmentationInspectionItemCondition.UpperThreshold = value; }
        }

        /// <summary>
        /// 上限しきい値比較演算子
        /// </summary>
        public ComparisonOperator? UpperThresholdOperator
        {
            // Same rule as the lower operator: null passes through as null, and any value is
            // converted.
            get
            {
                var upperOperator = this.InnnerSegmentationInspectionItemCondition.UpperThresholdOperator;
                if (upperOperator != null)
                {
                    var operatorValue = upperOperator.GetValueOrDefault();
                    return operatorValue.ConvertComparisonOperator();
                }
                return null;
            }
        }

        /// <summary>
        /// 面積
        /// </summary>
        public int Area
        {
            get { return this.InnnerSegmentationInspectionItemCondition.Area; }
            // The setter writes into the core condition at once, with no local copy to commit or
            // roll back.
            set { this.InnnerSegmentationInspectionItemCondition.Area = value; }
        }

        /// <summary>
        /// 面積比較演算子
        /// </summary>
        public ComparisonOperator? AreaOperator
        {
            get
            {
                // The core holds the area operator as a nullable ComparisonSizeLimitedOperator.
                // Null stays null, and a value is converted to ComparisonOperator.
                VI.Core.Data.ComparisonSizeLimitedOperator? areaOperator = this.InnnerSegmentationInspectionItemCondition.AreaOperator;
                if (areaOperator != null)
                {
                    VI.Core.Data.ComparisonSizeLimitedOperator operatorValue = areaOperator.GetValueOrDefault();
                    return operatorValue.ConvertComparisonOperator();
                }
                return null;
            }
        }

        /// <summary>
        /// 集合カウント
        /// </summary>
        public int Count
        {
            get { return this.InnnerSegmentationInspectionItemCondition.Count; }
            // As with Area, the new count goes straight into the shared core condition.
            set { this.InnnerSegmentationInspectionItemCondition.Count = value; }
        }

        /// <summary>
        /// 集合カウント比較演算子
        /// </summary>
        public ComparisonOperator CountOperator
        {
            // Unlike the other operators, the count operator is not nullable in the core
            // condition, so this getter returns a converted value with no null case.
            get { return this.InnnerSegmentationInspectionItemCondition.CountOperator.ConvertComparisonOperator(); }
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// This is assigned only in the constructor and is never null after it, and the setters
        /// above mutate this instance directly.
        /// </summary>
        private VI.Core.Prediction.Image.Inspection.SegmentationInspectionItemCondition InnnerSegmentationInspectionItemCondition { get; set; }

        #endregion

        #region コンストラクタ

        public SegmentationInspectionItemCondition(VI.Core.Prediction.Image.Inspection.SegmentationInspectionItemCondition segmentationInspectionItemCondition)
        {
            if (segmentationInspectionItemCondition == null)
                throw new ArgumentNullException(nameof(segmentationInspectionItemCondition));

            this.InnnerSegmentationInspectionItemCondition = segmentationInspectionItemCondition;
        }

        #endregion
    }
}
