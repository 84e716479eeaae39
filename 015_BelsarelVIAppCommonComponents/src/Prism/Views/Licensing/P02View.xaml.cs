using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.Licensing
{
    /// <summary>
    /// Licence wizard page shown in RegionNames.LicenseWizardContent; its view model is P02ViewModel.
    /// </summary>
    public partial class P02View : UserControl
    {
        public P02View()
        {
            InitializeComponent();
        }
    }
}
