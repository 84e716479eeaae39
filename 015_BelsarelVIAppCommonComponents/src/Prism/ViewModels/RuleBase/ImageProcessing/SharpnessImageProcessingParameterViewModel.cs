/*
 * Backs the parameter panel for a sharpness image-processing step shown in a Prism region. On each
 * navigation it exposes for binding the SharpnessImageProcessingParameter passed under that same
 * key. KList supplies the selectable values, which are the odd numbers from 1 to 21.
 */
using System.Collections.Generic;

using Prism.Mvvm;
using Prism.Regions;

using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
    public class SharpnessImageProcessingParameterViewModel : BindableBase, INavigationAware
    {
        #region 変更通知プロパティ

        private SharpnessImageProcessingParameter _SharpnessImageProcessingParameter;
        public SharpnessImageProcessingParameter SharpnessImageProcessingParameter
        {
            get { return _SharpnessImageProcessingParameter; }
            set { SetProperty(ref _SharpnessImageProcessingParameter, value); }
        }

        public List<int> KList { get; } = new List<int>() { 1, 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };

        #endregion

        public SharpnessImageProcessingParameterViewModel()
        {
        }

        #region INavigationAware メンバ

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A null context yields default, which replaces any parameter shown before.
            SharpnessImageProcessingParameter = navigationContext?.Parameters.GetValue<SharpnessImageProcessingParameter>("SharpnessImageProcessingParameter") ?? default;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true reuses this instance for every navigation to this view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion
    }
}
