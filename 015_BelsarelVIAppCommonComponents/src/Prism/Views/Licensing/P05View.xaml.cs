using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.Licensing
{
    /// <summary>
    /// Licence wizard page shown in RegionNames.LicenseWizardContent; its view model is P05ViewModel.
    /// </summary>
    public partial class P05View : UserControl
    {
        public P05View()
        {
            InitializeComponent();
        }
    }
}
