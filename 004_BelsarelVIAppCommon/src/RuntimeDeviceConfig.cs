/*
 * Builds and holds a device assignment per task: a config name, one RuntimeDeviceTaskConfig per
 * runnable task, and a flag for running machine-learning predictions in parallel.
 * CreateDefaultConfig walks the task data set hierarchy by hierarchy and gives each task a CPU
 * device by default. Machine-learning tasks get a GPU device when one is available. Every entry
 * gets batch size 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Common
{
    [DataContract()]
    public class RuntimeDeviceConfig
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "taskConfigs")]
        public IList<RuntimeDeviceTaskConfig> TaskConfigs { get; private set; } = new List<RuntimeDeviceTaskConfig>();

        /// <remarks>
        /// Machine Learningタスクの予測実行順を並列にするかしないか
        /// </remarks>
        [DataMember(Name = "isParallelPredictTasks")]
        public bool IsParallelPredictTasks { get; set; } = false;



        public static RuntimeDeviceConfig CreateDefaultConfig(TaskDataSet taskDataSet, string name)
        {
            if (null == taskDataSet) throw new ArgumentNullException(nameof(taskDataSet));

            var hierarchyTasks = taskDataSet.GetHierarchyTaskDictionary();

            var runtimeDeviceConfig = new RuntimeDeviceConfig()
            {
                Name = name,
            };

            // Tasks are added in the order the dictionary yields its hierarchy keys. Input-image
            // and None tasks get no entry.
            foreach (int hierarchy in hierarchyTasks.Keys)
            {
                string deviceName = "";

                foreach (var task in hierarchyTasks[hierarchy])
                {
                    if (task.TaskType == TaskType.InputImage || task.TaskType == TaskType.None)
                        continue;

                    // Device names are matched by substring, so any entry containing CPU
                    // qualifies. First throws InvalidOperationException when no such entry exists.
                    var deviceInfo = GPUDeviceInformation.AvailableDevices.First(device => device.Contains(DeviceType.CPU.ToString()));

                    if (task.TaskType.GetCategory() == TaskCategory.MachineLearning)
                    {
                        if (GPUDeviceInformation.AvailableDevices.Any(device => device.Contains(DeviceType.GPU.ToString())))
                        {
                            if (string.IsNullOrEmpty(deviceName))
                            {
                                // A machine-learning task gets the first GPU entry; tasks in other
                                // categories keep the CPU entry.
                                deviceInfo = GPUDeviceInformation.AvailableDevices.First(device => device.Contains(DeviceType.GPU.ToString()));
                            }
                            else
                            {
                                var index = int.Parse(deviceInfo.Split(':')[1], System.Globalization.CultureInfo.CurrentCulture);

                                deviceInfo = GPUDeviceInformation.AvailableDevices.FirstOrDefault(device =>
                                    device.Contains(DeviceType.GPU.ToString() + ":" + (index + 1).ToString()));

                                if (string.IsNullOrEmpty(deviceInfo))
                                {
                                    deviceInfo = GPUDeviceInformation.AvailableDevices.FirstOrDefault(device =>
                                        device.Contains(DeviceType.GPU.ToString()));
                                }
                            }

                        }
                    }

                    // The initializer runs after the parameterless constructor, so the DeviceName
                    // set here replaces the device that constructor picked.
                    var config = new RuntimeDeviceTaskConfig()
                    {
                        TaskName = task.Name,
                        DeviceName = deviceInfo,
                        BatchSize = 1,
                    };

                    runtimeDeviceConfig.TaskConfigs.Add(config);
                }
            }

            return runtimeDeviceConfig;
        }



        /// <summary>
        /// Copies whatever collection the deserializer placed in TaskConfigs into a List, so later
        /// Add calls work on a resizable list.
        /// </summary>
        [OnDeserialized]
        private void OnCompleteDeserialize(StreamingContext sc)
        {
            TaskConfigs = TaskConfigs.ToList();
        }
    }
}
