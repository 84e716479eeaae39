/*
 * Shows a localized warning dialog when CudaUtils reports that the graphics driver is
 * incompatible. By default the check runs only on the first call; any exception is logged instead
 * of being thrown.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.Common.Components.Prism;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Logging;
using System;

namespace Belsarel.VI.App.ModelingTool.Helpers
{
    public static class CudaCompatibilityChecker
    {
        /// <summary>
        /// Shared by all callers. The finally block clears it after the first call that passes the
        /// null check, whether that call warned, passed or threw.
        /// </summary>
        private static bool IsFirstTime = true;
        public static void Check(IResourceReader resourceReader, bool checkOnlyFirstTime = true)
        {
            if (resourceReader is null) throw new ArgumentNullException(nameof(resourceReader));

            try
            {
                // Passing false for checkOnlyFirstTime forces the check again on later calls.
                if(checkOnlyFirstTime && !IsFirstTime) return;
                if (CudaUtils.CheckDriverCompatibility() == false)
                {
                    DialogServices.ShowMessageDialog(
                        resourceReader.GetValue<string>("Messages.Warning.UpdateNvidiaGraphicsDriver"),
                        resourceReader.GetValue<string>("Common.Warning")
                        );
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("CudaCompatibilityChecker", ex);
            }
            finally
            {
                IsFirstTime = false;
            }
        }
    }
}
