/*
 * ContourLengthShapeExtractionParameterViewModel edits the length limits of a contour-length
 * shape-extraction parameter received through navigation. Minimum choices are integers. Maximum
 * choices are strings, so the list can begin with a localized "no maximum" entry. MaxLengthText
 * converts between that text and MaxLength: a negative MaxLength is shown as the no-maximum text,
 * and text that does not parse as an integer is stored as Int32.MinValue. The parameter must be
 * assigned before MaxLengthText is written, because the setter dereferences it.
 */
using System;
using System.Collections.Generic;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.App.Common.Components.Model.RuleBase;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction
{
    /// <summary>
    /// 輪郭線長図形抽出のパラメータのViewModelです。
    /// </summary>
    public class ContourLengthShapeExtractionParameterViewModel : BindableBase,
        INavigationAware
    {
        #region コンストラクタ

        /// <summary>
        /// 輪郭線長図形抽出のパラメータのViewModelのコンストラクタです。
        /// </summary>
        public ContourLengthShapeExtractionParameterViewModel()
        {
        }

        #endregion



        #region フィールド

        /// <summary>
        /// 最大輪郭線長の文字列を取得もしくは設定します。
        /// </summary>
        private string maxLengthText;

        /// <summary>
        /// 輪郭線長図形抽出のパラメータを取得もしくは設定します。
        /// </summary>
        private ContourLengthShapeExtractionParameter contourLengthShapeExtractionParameter;

        #endregion



        #region プロパティ

        /// <summary>
        /// 最大輪郭線長無しの表示文字列を取得します。
        /// </summary>
        private static string NoMaximumLengthText => new ResourceDictionaryReader(null).GetValue<String>("Prism.View.RuleBase.NoMaximumLength");

        /// <summary>
        /// 輪郭線長図形抽出のパラメータを取得もしくは設定します。
        /// </summary>
        public ContourLengthShapeExtractionParameter ContourLengthShapeExtractionParameter
        {
            get => this.contourLengthShapeExtractionParameter;

            // Assigning a new parameter does not refresh MaxLengthText. Only OnNavigatedTo does
            // that.
            set => this.SetProperty(ref this.contourLengthShapeExtractionParameter, value);
        }

        /// <summary>
        /// 最大輪郭線長の文字列のリストを取得もしくは設定します。
        /// </summary>
        public List<String> MaxLengthList { get; } = new List<String>() { NoMaximumLengthText, "5", "10", "100", "500", "1000", "10000" };

        /// <summary>
        /// 最小輪郭線長の値のリストを取得もしくは設定します。
        /// </summary>
        public List<int> MinLengthList { get; } = new List<int>() { 0, 5, 10, 100, 500, 1000, 10000 };

        /// <summary>
        /// 最大輪郭線長の文字列を取得もしくは設定します。
        /// </summary>
        public String MaxLengthText
        {
            // Returns the stored text, which can differ from the parameter's current MaxLength.
            get => this.maxLengthText;

            set
            {
                this.SetProperty(ref this.maxLengthText, value);
                // There is no null check on the parameter here. Example: "1000" stores 1000, while
                // the no-maximum text stores Int32.MinValue.
                this.ContourLengthShapeExtractionParameter.MaxLength = (Int32.TryParse(this.maxLengthText, out Int32 maxLength))
                                            && !Double.IsInfinity(maxLength) ? maxLength : Int32.MinValue;
            }
        }

        #endregion

        #region INavigationAwareの実装
        /// <summary>
        /// ナビゲーション実施後の呼び出し処理です。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテキスト</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The lookup key is the type name of ContourLengthShapeExtractionParameter.
            this.ContourLengthShapeExtractionParameter = navigationContext?.Parameters.GetValue<ContourLengthShapeExtractionParameter>(typeof(ContourLengthShapeExtractionParameter).Name);

        if (this.ContourLengthShapeExtractionParameter == null)
        {
            // Without a parameter, the method returns before the setter could dereference null.
            return;
        }

        // This assignment runs the setter, which writes MaxLength back. Values of zero and above
        // round-trip unchanged, while negatives become Int32.MinValue.
        this.MaxLengthText = (this.ContourLengthShapeExtractionParameter.MaxLength < 0) ? NoMaximumLengthText
                                                              : this.ContourLengthShapeExtractionParameter.MaxLength.ToString();
    }

        /// <summary>
        /// ナビゲーション対象であるかを判定します。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテキスト</param>
        /// <returns>ナビゲーション対象であるか否か</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this instance rather than create a new one.
            return true;
        }

        /// <summary>
        /// ナビゲーション実施前の呼び出し処理です。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテキスト</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        #endregion
    }
}
