using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.Licensing
{
    /// <summary>
    /// Licence wizard page shown in RegionNames.LicenseWizardContent; its view model is P04ViewModel.
    /// </summary>
    public partial class P04View : UserControl
    {
        public P04View()
        {
            InitializeComponent();
        }
    }
}
