/*
 * Backs the parameter panel for a Sobel image-processing step shown in a Prism region. Each
 * navigation replaces the bound SobelImageProcessingParameter with the one passed under that key.
 * Three fixed lists supply the selectable values: orders of 0 or 1 for X and Y, and odd kernel
 * sizes from 3 to 21.
 */
using System.Collections.Generic;

using Prism.Mvvm;
using Prism.Regions;

using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
    public class SobelImageProcessingParameterViewModel : BindableBase, INavigationAware
    {
        #region 変更通知プロパティ

        private SobelImageProcessingParameter _SobelImageProcessingParameter;
        public SobelImageProcessingParameter SobelImageProcessingParameter
        {
            get { return _SobelImageProcessingParameter; }
            set { SetProperty(ref _SobelImageProcessingParameter, value); }
        }

        public List<int> XOrderList { get; } = new List<int>() { 0, 1 };
        public List<int> YOrderList { get; } = new List<int>() { 0, 1 };
        /// <summary>
        /// Unlike the sharpness list, the kernel sizes start at 3 rather than 1.
        /// </summary>
        public List<int> KernelSizeList { get; } = new List<int>() { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };

        #endregion

        public SobelImageProcessingParameterViewModel()
        {
        }

        #region INavigationAware メンバ

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A null context yields default, which replaces any parameter shown before.
            SobelImageProcessingParameter = navigationContext?.Parameters.GetValue<SobelImageProcessingParameter>("SobelImageProcessingParameter") ?? default;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion
    }
}
