/*
 * Maps a task's TaskType to display text read from a resource dictionary at construction. Only
 * TaskType.None is registered.
 */
using System.Collections.Generic;
using System.Resources;

namespace Belsarel.VI.App.Common.Components.Model
{
    public class TaskTypeText
    {
        private readonly Dictionary<TaskType, string> _TaskTypes;

        public TaskTypeText()
        {
            var reader = new ResourceDictionaryReader(null);
            _TaskTypes = new Dictionary<TaskType, string>
            {
                { TaskType.None, reader.GetValue<string>("TaskType_None") },
            };
        }

        /// <summary>
        /// Both a null taskData and a type missing from the dictionary return the None text, so
        /// with the current single entry every call returns that text.
        /// </summary>
        public string GetTaskTypeName(TaskData taskData)
        {
            if (taskData != null)
            {
                if (_TaskTypes.ContainsKey(taskData.TaskType))
                {
                    return _TaskTypes[taskData.TaskType];
                }
            }

            return _TaskTypes[TaskType.None];
        }
    }
}
