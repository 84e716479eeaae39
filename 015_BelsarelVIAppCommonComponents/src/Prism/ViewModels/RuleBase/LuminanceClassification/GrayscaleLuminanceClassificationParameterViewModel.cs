/*
 * Holds a grayscale luminance classification parameter received through Prism navigation, offers
 * the class names from its task data for selection, and writes the chosen name back into that
 * parameter. OnNavigatedTo stores the parameter first, then fills ClassNameList from
 * TaskData.ClassNames, then selects the parameter's current ClassName if the list has it and
 * otherwise the first name. Because the SelectedClassName setter writes into the parameter, that
 * fallback replaces the stored ClassName. The three border lists are fixed choices from 0 to 1 in
 * steps of 0.1 for binding.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.LuminanceClassification
{
    /// <summary>
    /// When OnNavigatedTo returns early, ClassNameList and SelectedClassName keep the values from
    /// the previous visit, because they are replaced only after both of its null checks pass.
    /// </summary>
    public class GrayscaleLuminanceClassificationParameterViewModel
        : BindableBase, INavigationAware
    {
        /// <summary>
        /// 輝度
        /// </summary>
        public List<double> MinBorderList { get; } = new List<double>()
        {
            0,
            0.1,
            0.2,
            0.3,
            0.4,
            0.5,
            0.6,
            0.7,
            0.8,
            0.9,
            1.0
        };

        /// <summary>
        /// 輝度
        /// </summary>
        public List<double> MaxBorderList { get; } = new List<double>()
        {
            0,
            0.1,
            0.2,
            0.3,
            0.4,
            0.5,
            0.6,
            0.7,
            0.8,
            0.9,
            1.0
        };

        /// <summary>
        /// 割合
        /// </summary>
        public List<double> RateBorderList { get; } = new List<double>()
        {
            0,
            0.1,
            0.2,
            0.3,
            0.4,
            0.5,
            0.6,
            0.7,
            0.8,
            0.9,
            1.0
        };

        /// <summary>
        /// 利用できるクラスのリスト
        /// </summary>
        public List<string> ClassNameList
        {
            get
            {
                return classNameList;
            }
            // Only OnNavigatedTo assigns this, and ToList gives a new list each time, so
            // SetProperty raises a change notification on every successful navigation.
            private set
            {
                SetProperty(ref this.classNameList, value);
            }
        }

        /// <summary>
        /// 選択されたクラス名
        /// </summary>
        public string SelectedClassName
        {
            get
            {
                return selectedClassName;
            }
            set
            {
                // SetProperty raises PropertyChanged only when the name differs, but the write to
                // the parameter below does not depend on that.
                SetProperty(ref this.selectedClassName, value);

                // While a parameter is set, it is written even when the value is unchanged, so
                // the model always follows the selection.
                if (this.grayscaleLuminanceClassificationParameter != null)
                    this.grayscaleLuminanceClassificationParameter.ClassName = this.selectedClassName;
            }
        }

        /// <summary>
        /// グレースケール濃淡判定規定クラス
        /// </summary>
        public GrayscaleLuminanceClassificationParameter GrayscaleLuminanceClassificationParameter
        {
            get
            {
                return grayscaleLuminanceClassificationParameter;
            }
            set
            {
                SetProperty(ref this.grayscaleLuminanceClassificationParameter, value);
            }
        }

        /// <summary>
        /// クラスのリスト
        /// </summary>
        private List<string> classNameList;

        /// <summary>
        /// 選択されたクラス名
        /// </summary>
        private string selectedClassName;

        /// <summary>
        /// グレースケール濃淡判定規定クラス
        /// </summary>
        private GrayscaleLuminanceClassificationParameter grayscaleLuminanceClassificationParameter;

        /// <summary>
        /// ナビゲーション用のコンストラクタ
        /// </summary>
        public GrayscaleLuminanceClassificationParameterViewModel()
        {

        }

        /// <summary>
        /// 画面遷移後に動作する
        /// </summary>
        /// <param name="navigationContext">画面遷移パラメータ</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A null context leaves navigationParameter null, which leads to the early return
            // below.
            var navigationParameter = navigationContext?.Parameters.GetValue<GrayscaleLuminanceClassificationParameter>("GrayscaleLuminanceClassificationParameter");

            // This is assigned before the null check, so a navigation without a parameter clears
            // the previous parameter but leaves the old class list and selection.
            this.GrayscaleLuminanceClassificationParameter = navigationParameter;

            var grayscaleLuminanceClassificationParameter = this.GrayscaleLuminanceClassificationParameter;

            if (grayscaleLuminanceClassificationParameter == null)
                return;

            var taskData = grayscaleLuminanceClassificationParameter.TaskData;

            // When TaskData is null, the new parameter is kept but its ClassName is neither
            // checked against a list nor overwritten.
            if (taskData == null)
                return;

            // ToList makes a separate list, so later changes to ClassNames do not appear here
            // until the next navigation.
            this.ClassNameList = taskData.ClassNames.ToList();


            var existList = false;
            // With names ["A", "B"] and ClassName "B", the loop selects "B" and stops at the first
            // match, and the setter writes the same "B" back.
            foreach (var className in this.classNameList.Where(className => className == this.GrayscaleLuminanceClassificationParameter.ClassName))
            {
                this.SelectedClassName = className;
                existList = true;
                break;
            }

            // With ClassName "C" or null, nothing matches, so "A" is selected and written into the
            // parameter in place of it. With an empty ClassNames, FirstOrDefault gives null and
            // the parameter's ClassName becomes null.
            if (!existList)
            {
                this.SelectedClassName = this.classNameList.FirstOrDefault();
            }
        }

        /// <summary>
        /// 画面遷移に使用可能かを判定する
        /// </summary>
        /// <param name="navigationContext">画面遷移用のパラメータ</param>
        /// <returns>使用する場合True</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance, so OnNavigatedTo runs again on the
            // same object with whatever state the last visit left.
            return true;
        }

        /// <summary>
        /// 画面遷移から離れる際に動作する
        /// </summary>
        /// <param name="navigationContext"></param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        { }
    }
}
