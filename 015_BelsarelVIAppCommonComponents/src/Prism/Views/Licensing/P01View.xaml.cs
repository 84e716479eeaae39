using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.Licensing
{
    /// <summary>
    /// Licence wizard page shown in RegionNames.LicenseWizardContent; its view model is P01ViewModel.
    /// </summary>
    public partial class P01View : UserControl
    {
        public P01View()
        {
            InitializeComponent();
        }
    }
}
