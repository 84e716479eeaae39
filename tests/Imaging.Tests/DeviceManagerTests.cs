/*
 * Drives the device manager through initialisation, and through disconnecting and reconnecting one
 * device. The first test swaps the global logger for one that records entries and expects exactly
 * one device of each of five device types. It also looks for a logged init failure that carries an
 * exception, and restores the previous logger in finally so later tests log as before. The second
 * test expects reconnecting to yield a new object with the old name that replaces the released one
 * in Devices.
 */
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Imaging.Basler;
using Belsarel.VI.Core.Imaging.Devices;
using Belsarel.VI.Core.Imaging.Keyence;
using Belsarel.VI.Core.Imaging.Nikon;
using Belsarel.VI.Core.Imaging.Omron;
using Belsarel.VI.Core.Imaging.VideoCapture.Windows;
using Belsarel.VI.Core.Logging;

namespace Imaging.Tests
{
    public class DeviceManagerTests
    {
        private class ListLogger : LoggerBase
        {
            /// <summary>
            /// Adds are made under a lock on the list itself, so concurrent Log calls cannot
            /// corrupt it.
            /// </summary>
            public readonly List<LogEntry> Entries = new List<LogEntry>();

            public override void Log(LogEntry entry)
            {
                lock (Entries) Entries.Add(entry);
            }
        }

        [Fact]
        public void Initialize_ListsEveryVendorsCamera_LogsTheModelThatIsMissing()
        {
            var logger = new ListLogger();
            var previous = LogManager.Logger;
            LogManager.Logger = logger;
            try
            {
                using var manager = new DeviceManager();
                manager.Initialize();

                var devices = manager.Devices;
                Assert.Single(devices.OfType<WindowsDevice>());
                Assert.Single(devices.OfType<NikonImagingDevice>());
                Assert.Single(devices.OfType<OmronImagingDevice>());
                Assert.Single(devices.OfType<KeyenceImagingDevice>());
                Assert.Single(devices.OfType<BaslerImagingDevice>());
                // The stand-in has a D810 only: the D5200 fails and is logged.
                Assert.Contains(logger.Entries, entry => entry.Message == DeviceStrings.NikonDeviceManagerAltInitFailed && entry.Exception != null);
            }
            finally
            {
                LogManager.Logger = previous;
            }
        }

        [Fact]
        public void Reconnect_AfterDisconnect_ReturnsTheOmronDeviceOpenedAgain_InDevices()
        {
            using var manager = new DeviceManager();
            manager.Initialize();
            var released = manager.Devices.OfType<OmronImagingDevice>().Single();

            // Disconnect comes first. Reconnect is then handed the released object and returns the
            // device to use from then on.
            manager.Disconnect(released);
            var device = manager.Reconnect(released);

            Assert.NotSame(released, device);
            Assert.Equal(released.Name, device.Name);
            Assert.Contains(device, manager.Devices);
            Assert.DoesNotContain(released, manager.Devices);
        }
    }
}
