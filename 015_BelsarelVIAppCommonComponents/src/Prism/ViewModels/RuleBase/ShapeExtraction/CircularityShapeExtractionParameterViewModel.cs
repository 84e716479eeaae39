/*
 * CircularityShapeExtractionParameterViewModel exposes a circularity shape-extraction parameter
 * received through navigation. It provides fixed minimum and maximum choice lists for the view to
 * bind to, and all value handling is left to the parameter object itself. Leaving the screen does
 * nothing.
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
    /// 真円度図形抽出のパラメータのViewModelです。
    /// </summary>
    public class CircularityShapeExtractionParameterViewModel : BindableBase,
        INavigationAware
    {
        /// <summary>
        /// 真円度図形抽出のパラメータのViewModelのコンストラクタです。
        /// </summary>

        #region コンストラクタ

        public CircularityShapeExtractionParameterViewModel()
        {

        }

        #endregion



        #region フィールド

        /// <summary>
        /// 真円度図形抽出のパラメータを取得もしくは設定します。
        /// </summary>
        private CircularityShapeExtractionParameter circularityShapeExtractionParameter;

        #endregion



        #region プロパティ

        /// <summary>
        /// 真円度図形抽出のパラメータを取得もしくは設定します。
        /// </summary>
        public CircularityShapeExtractionParameter CircularityShapeExtractionParameter
        {
            get => this.circularityShapeExtractionParameter;

            // Prism's SetProperty raises a change notification only when the reference actually
            // changes.
            set => this.SetProperty(ref this.circularityShapeExtractionParameter, value);
        }


        /// <summary>
        /// 最大真円度の値のリストを取得もしくは設定します。
        /// </summary>
        public List<Double> MaxRateList { get; } = new List<Double>() { 0.0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };

        /// <summary>
        /// 最小真円度の値のリストを取得もしくは設定します。
        /// </summary>
        public List<Double> MinRateList { get; } = new List<Double>() { 0.0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };
                
        #endregion


        #region INavigationAwareの実装
        /// <summary>
        /// ナビゲーション実施後の呼び出し処理です。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテキスト</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The parameter is looked up under its type name. Unlike the area and contour-length
            // view models, no null check follows, because nothing else here depends on the value.
            this.CircularityShapeExtractionParameter = navigationContext?.Parameters.GetValue<CircularityShapeExtractionParameter>(typeof(CircularityShapeExtractionParameter).Name);
        }

        /// <summary>
        /// ナビゲーション対象であるかを判定します。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテキスト</param>
        /// <returns>ナビゲーション対象であるか否か</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this instance, and each navigation replaces the
            // parameter.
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
