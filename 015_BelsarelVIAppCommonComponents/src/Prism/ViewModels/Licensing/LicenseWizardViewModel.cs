/*
 * Hosts the license wizard dialog window. Construction makes the window non-resizable, sized to
 * its content and closable, and reads its title from the resource dictionary. When the dialog
 * opens, it logs entry, requires the opener's parameters and passes their LicenseConfig on to the
 * first wizard page by navigating the LicenseWizardContent region to P01ViewModel.
 */
using Belsarel.VI.App.Common.Components.Model.Licensing;
using Belsarel.VI.Core.Logging;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Windows;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.Licensing
{
    public class LicenseWizardViewModel : DialogWindowViewModel
    {
        // コンストラクタ
        public LicenseWizardViewModel()
        {
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            CanClose = true;
            var reader = new ResourceDictionaryReader(null);
            Title = reader.GetValue<string>("LicenseWizardTitleText");
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // ロガー
            var logger = LogManager.Logger;
            var message = GetType().Name;
            logger.Information($"{message}.Enter", null);

            // A null parameter set throws before any navigation happens, so the content region
            // stays empty.
            if (parameters is null)
            {
                // ERROR: 指定なし
                throw new ArgumentNullException(nameof(parameters));
            }
            
            // P01ViewModel へ渡すパラメタ
            var navParams = new NavigationParameters
            {
                { "LicenseConfig", parameters.GetValue<LicenseConfig>("LicenseConfig") }
            };

            // P01ViewModel へ移行
            RegionManager.RequestNavigate(RegionNames.LicenseWizardContent, "P01ViewModel", navParams);
        }
    }
}
