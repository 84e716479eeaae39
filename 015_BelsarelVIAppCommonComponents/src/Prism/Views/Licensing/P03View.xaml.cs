using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.Licensing
{
    /// <summary>
    /// Licence wizard page shown in RegionNames.LicenseWizardContent; its view model is P03ViewModel.
    /// </summary>
    public partial class P03View : UserControl
    {
        public P03View()
        {
            InitializeComponent();
        }
    }
}
