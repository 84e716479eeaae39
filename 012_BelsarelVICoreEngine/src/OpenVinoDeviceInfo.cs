/*
 * Lists the device names reported by the native OpenVINO layer, querying the native library again
 * on every read of the property.
 */
using Belsarel.VI.Core.Logging;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Belsarel.VI.Core.Engine
{
    public static class OpenVinoDeviceInfo
    {
        public static IReadOnlyCollection<string> AvailableDeviceNames
        {
            get
            {
                List<string> availablNamesList = new List<string>();

                // Any failure, including a native library that cannot be loaded, is logged, and
                // the names collected so far are returned, so callers get an empty or partial list
                // instead of an exception.
                try
                {
                    int availableDeviceNum = OpenVinoNative.OpenVinoImagePredictor_GetAvailableDeviceNum();
                    for (int i = 0; i < availableDeviceNum; i++)
                    {
                        // Each name is read into a 256-character buffer whose capacity is passed
                        // as the size limit.
                        StringBuilder deviceNameBuilder = new StringBuilder(256);
                        OpenVinoNative.OpenVinoImagePredictor_GetAvailableDeviceName(i, deviceNameBuilder, deviceNameBuilder.Capacity);
                        availablNamesList.Add(deviceNameBuilder.ToString());
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error($"Failed to get {nameof(OpenVinoDeviceInfo)}.{nameof(AvailableDeviceNames)}", ex);
                }

                return availablNamesList;
            }
        }

        private static class OpenVinoNative
        {
            [DllImport("Belsarel.VI.Core.Engine.Native", EntryPoint = "OpenVinoImagePredictor_GetAvailableDeviceNum",
                BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern int OpenVinoImagePredictor_GetAvailableDeviceNum();

            [DllImport("Belsarel.VI.Core.Engine.Native", EntryPoint = "OpenVinoImagePredictor_GetAvailableDeviceName",
                BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern void OpenVinoImagePredictor_GetAvailableDeviceName(
            int p0, [Out]StringBuilder p1, int p2);
        }
    }
}
