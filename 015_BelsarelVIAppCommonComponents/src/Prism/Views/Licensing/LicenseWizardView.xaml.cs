using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.Licensing
{
    /// <summary>
    /// Licence wizard dialog: hosts the region RegionNames.LicenseWizardContent that the pages are
    /// navigated into; its view model is LicenseWizardViewModel.
    /// </summary>
    public partial class LicenseWizardView : UserControl
    {
        public LicenseWizardView()
        {
            InitializeComponent();
        }
    }
}
