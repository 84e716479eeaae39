using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.Licensing
{
    /// <summary>
    /// Licence wizard page shown in RegionNames.LicenseWizardContent; its view model is P08ViewModel.
    /// </summary>
    public partial class P08View : UserControl
    {
        public P08View()
        {
            InitializeComponent();
        }
    }
}
