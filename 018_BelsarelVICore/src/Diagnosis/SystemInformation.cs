using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Belsarel.VI.Core.Diagnosis
{
    /// <summary>Physical memory in megabytes.</summary>
    public class MemoryMetrics
    {
        public double Total { get; set; }

        public double Free { get; set; }
    }

    public static class SystemInformation
    {
        /// <summary>Total and available physical memory (MB), read from /proc/meminfo.</summary>
        public static MemoryMetrics GetMemoryMetrics()
        {
            var values = File.ReadAllLines("/proc/meminfo")
                .Select(line => line.Split(':'))
                .Where(parts => parts.Length == 2)
                .ToDictionary(parts => parts[0].Trim(), parts => double.Parse(parts[1].Trim().Split(' ')[0]) / 1024.0);
            return new MemoryMetrics
            {
                Total = values["MemTotal"],
                Free = values.TryGetValue("MemAvailable", out double available) ? available : values["MemFree"]
            };
        }

        /// <summary>A stable anonymous id of this machine (hash of its machine id, else its name).</summary>
        public static string GetDeviceId()
        {
            string source = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)));
        }
    }
}
