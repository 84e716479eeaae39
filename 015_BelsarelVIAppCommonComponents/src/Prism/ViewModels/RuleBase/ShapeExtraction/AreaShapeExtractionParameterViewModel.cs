/*
 * AreaShapeExtractionParameterViewModel edits the area limits of an area shape-extraction
 * parameter received through navigation. Minimum choices are integers. Maximum choices are
 * strings, so the list can begin with a localized "no maximum" entry. MaxAreaText converts between
 * that text and the parameter's MaxArea: a negative MaxArea is displayed as the no-maximum text,
 * and text that does not parse as an integer is stored as Int32.MinValue. The parameter must be
 * set before MaxAreaText is written.
 */
using System;
using System.Collections.Generic;
using Belsarel.VI.App.Common.Components.Model.RuleBase;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction
{
    /// <summary>
    /// 面積図形抽出のパラメータのViewModelです。
    /// </summary>
    public class AreaShapeExtractionParameterViewModel : BindableBase,
        INavigationAware
    {
        /// <summary>
        /// 面積図形抽出のパラメータのViewModelのコンストラクタです。
        /// </summary>

        #region コンストラクタ

        public AreaShapeExtractionParameterViewModel()
        {
        }

        #endregion



        #region フィールド

        /// <summary>
        /// 最大面積の文字列を取得もしくは設定します。
        /// </summary>
        private string maxAreaText;

        /// <summary>
        /// 面積図形抽出のパラメータを取得もしくは設定します。
        /// </summary>
        private AreaShapeExtractionParameter areaShapeExtractionParameter;

        #endregion



        #region プロパティ

        /// <summary>
        /// 最大面積無しの表示文字列を取得します。
        /// </summary>
        private static string NoMaximumAreaText => new ResourceDictionaryReader(null).GetValue<String>("Prism.View.RuleBase.NoMaximumArea");

        /// <summary>
        /// 面積図形抽出のパラメータを取得もしくは設定します。
        /// </summary>
        public AreaShapeExtractionParameter AreaShapeExtractionParameter
        {
            get => this.areaShapeExtractionParameter;

            // Assigning this property does not update MaxAreaText. Only OnNavigatedTo keeps the
            // two in step.
            set => this.SetProperty(ref this.areaShapeExtractionParameter, value);
        }

        /// <summary>
        /// 最大面積の文字列のリストを取得もしくは設定します。
        /// </summary>
        public List<String> MaxAreaList { get; } = new List<String>() { NoMaximumAreaText, "5", "10", "100", "500", "1000", "10000" };

        /// <summary>
        /// 最小面積の値のリストを取得もしくは設定します。
        /// </summary>
        public List<int> MinAreaList { get; } = new List<int>() { 0, 5, 10, 100, 500, 1000, 10000 };


        /// <summary>
        /// 最大面積の文字列を取得もしくは設定します。
        /// </summary>
        public String MaxAreaText
        {
            // Returns the text as set, which may differ from the current MaxArea.
            get => this.maxAreaText;

            set
            {
                this.SetProperty(ref this.maxAreaText, value);
                // This dereferences the parameter without a null check. Example: "500" stores 500,
                // while the no-maximum text, or any other non-integer text, stores Int32.MinValue.
                this.AreaShapeExtractionParameter.MaxArea = (Int32.TryParse(this.maxAreaText, out Int32 maxArea))
                                            && !Double.IsInfinity(maxArea) ? maxArea : Int32.MinValue;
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
            // The parameter is looked up under the type name of AreaShapeExtractionParameter.
            this.AreaShapeExtractionParameter = navigationContext?.Parameters.GetValue<Model.RuleBase.ShapeExtraction.AreaShapeExtractionParameter>(typeof(AreaShapeExtractionParameter).Name);

            if (this.AreaShapeExtractionParameter == null)
            {
                // With no parameter there is nothing to show, and MaxAreaText keeps its previous
                // value.
                return;
            }

            // This assignment goes through the setter, which writes MaxArea back. A MaxArea of 500
            // round-trips unchanged, but a negative value such as -1 becomes Int32.MinValue.
            this.MaxAreaText = (this.AreaShapeExtractionParameter.MaxArea < 0) ? NoMaximumAreaText
                                                                 : this.AreaShapeExtractionParameter.MaxArea.ToString();

        }

        /// <summary>
        /// ナビゲーション対象であるかを判定します。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテキスト</param>
        /// <returns>ナビゲーション対象であるか否か</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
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
