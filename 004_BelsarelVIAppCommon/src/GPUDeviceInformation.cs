/*
 * Lists compute devices and reads GPU memory on Windows. AvailableDevices asks WMI for display
 * adapters, keeps those whose description contains one of the listed GPU brand words, and names
 * them "GPU:0", "GPU:1" and so on, followed by a final "CPU" entry. GetTotalMemory and
 * GetFreeMemory run nvidia-smi, found at one of two fixed paths, and read one output line per GPU.
 * Any failure in those methods comes back as -1.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Management;

using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.Common
{
    public static class GPUDeviceInformation
    {
        /// <summary>
        /// Default install path of nvidia-smi.exe
        /// </summary>
        private const string NVIDIA_SMI_FILE_PATH_1 = @"C:\Program Files\NVIDIA Corporation\NVSMI\nvidia-smi.exe";
        /// <summary>
        /// If some driver not found, this path help to search
        /// </summary>
        private const string NVIDIA_SMI_FILE_PATH_2 = @"C:\Windows\System32\nvidia-smi.exe";

        /// <summary>
        /// Checked on each access, the first path before the second. It is null when neither file
        /// exists, which the memory methods turn into -1.
        /// </summary>
        private static string NVIDIA_SMI_FILE_PATH
        {
            get
            {
                if (File.Exists(NVIDIA_SMI_FILE_PATH_1))
                    return NVIDIA_SMI_FILE_PATH_1;
                else if (File.Exists(NVIDIA_SMI_FILE_PATH_2))
                    return NVIDIA_SMI_FILE_PATH_2;
                else
                    return null;
            }
        }

        public static IReadOnlyCollection<string> AvailableDevices
        {
            get
            {
                try
                {
                // Each read runs a fresh WMI query, so the list reflects the adapters present at
                // that moment.
                using (ManagementClass mc = new ManagementClass("Win32_VideoController"))
                using (ManagementObjectCollection moc = mc.GetInstances())
                {
                    List<string> availableDevices = new List<string>();

                    string deviceName = DeviceType.CPU.ToString();
                    string gpuDeviceName = DeviceType.GPU.ToString();
                    // Counts only matching adapters, so the numbers stay consecutive in WMI
                    // enumeration order: adapters described "Basic Display Adapter" and "Example
                    // RTX 4000" give just "GPU:0", for the second one.
                    int header_ids = 0;

                    foreach (ManagementBaseObject mo in moc)
                    {
                        // Matching is a case-insensitive substring search, so a brand word
                        // anywhere in the description counts.
                        string description = mo["Description"].ToString();
                        // GTX, RTX, Quadro, Tesla, Titan, NVS
                        if (description.IndexOf("GTX", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            description.IndexOf("RTX", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            description.IndexOf("Quadro", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            description.IndexOf("Tesla", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            description.IndexOf("Titan", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            description.IndexOf("NVS", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            description.IndexOf("AMD", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            description.IndexOf("Radeon", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            availableDevices.Add(gpuDeviceName + ":" + header_ids.ToString(CultureInfo.CurrentCulture));
                            header_ids++;
                        }
                    }

                    // CPU is always added last, so two matching adapters give {"GPU:0", "GPU:1",
                    // "CPU"} and none gives {"CPU"}.
                    availableDevices.Add(deviceName);

                    return availableDevices;
                }
                }
                catch (PlatformNotSupportedException e)
                {
                    // WMI is Windows-only: elsewhere no display adapter is found, as when none matches.
                    LogManager.Logger.Warning("Cannot list display adapters: " + e.Message);
                    return new List<string> { DeviceType.CPU.ToString() };
                }
            }
        }

        public static int GetTotalMemory(int deviceIndex)
        {
            try
            {
                string filePath = NVIDIA_SMI_FILE_PATH;

                if (filePath == null)
                    return -1;

                // With noheader and nounits, nvidia-smi prints only a number in MiB for each GPU,
                // one line per GPU.
                ProcessStartInfo start = new ProcessStartInfo
                {
                    FileName = filePath,
                    Arguments = "--query-gpu=memory.total --format=csv,noheader,nounits",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                };
                Process process = Process.Start(start);
                // The trailing newline is trimmed first so no empty last entry appears. On
                // Windows, where NewLine is "\r\n", the output "8192\r\n24576" with deviceIndex 1
                // gives 24576. ReadToEnd blocks until the tool closes its output.
                string[] result = process.StandardOutput.ReadToEnd().TrimEnd().Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

                // Any deviceIndex outside the lines, negatives included, ends as -1, either
                // through this check or through the catch.
                if (result.Length >= deviceIndex)
                    return int.Parse(result[deviceIndex], CultureInfo.CurrentCulture);

                return -1;
            }
            catch (Exception e)
            {
                // Every exception, whether from starting the tool or from parsing its output, is
                // logged and mapped to -1.
                LogManager.Logger.Error("Cannot get free memory", e);
                return -1;
            }
        }

        /// <summary>
        /// Same steps and parsing as GetTotalMemory, but querying memory.free, so the value is the
        /// currently unused MiB of that GPU.
        /// </summary>
        public static int GetFreeMemory(int deviceIndex)
        {
            try
            {
                string filePath = NVIDIA_SMI_FILE_PATH;

                if (filePath == null)
                    return -1;

                ProcessStartInfo start = new ProcessStartInfo
                {
                    FileName = filePath,
                    Arguments = "--query-gpu=memory.free --format=csv,noheader,nounits",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,

                };
                Process process = Process.Start(start);
                string[] result = process.StandardOutput.ReadToEnd().TrimEnd().Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

                if (result.Length >= deviceIndex)
                    return int.Parse(result[deviceIndex], CultureInfo.CurrentCulture);

                return -1;
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("Cannot get free memory", e);
                return -1;
            }
        }
    }
}
