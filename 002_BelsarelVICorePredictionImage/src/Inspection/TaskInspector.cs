/*
 * Runs every inspection item against a task output and merges their verdicts into one total result
 * string. It also keeps the ordered, id-tagged item list that items are added to, removed from and
 * moved within. The static Initialize sets the shared default result and, through
 * TaskInspectionItem.Initialize, the default matched value, so it should run before inspectors or
 * items are created or loaded. DefaultResult doubles as the no-match marker: an item's result
 * counts as a finding only when it differs from it.
 */
using Belsarel.VI.Core.Prediction.Image.Output;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Inspection
{
    [DataContract]
    [KnownType(typeof(TaskInspectionItem))]
    public class TaskInspector : ITaskInspector
    {
        [DataMember(Name = "isEnabled")]
        public bool? IsEnabled { get; set; }

        [DataMember(Name = "defaultResult")]
        private string _DefaultResult = _DefaultResultValue;
        public string DefaultResult
        {
            // A null stored value, as after DataContract deserialization, which runs neither the
            // constructor nor field initializers, falls back to the static default on read.
            get => _DefaultResult ?? (_DefaultResult = _DefaultResultValue);
            set => _DefaultResult = value;
        }

        [DataMember(Name = "items")]
        private List<ITaskInspectionItem> InnerItems = new List<ITaskInspectionItem>();

        public IReadOnlyList<ITaskInspectionItem> Items => InnerItems;

        private static string _DefaultResultValue = null;

        public static void Initialize(string defaultResult, string defaultMatchedResult)
        {
            _DefaultResultValue = defaultResult;
            TaskInspectionItem.Initialize(defaultMatchedResult);
        }

        public TaskInspector()
        {
            DefaultResult = _DefaultResultValue;
        }

        public ITaskInspectionOutput Evaluate(ITaskOutput taskOutput)
        {
            if(taskOutput == null)
            {
                throw new ArgumentNullException(nameof(taskOutput));
            }
            // Only an explicit false disables the inspector; null counts as enabled.
            if(IsEnabled == false)
            {
                return null;
            }
            TaskInspectionOutput output = new TaskInspectionOutput();
            output.TaskInspector = this;
            var itemOutputs = new List<ITaskInspectionItemOutput>();

            // Starting from the default, the first differing item result replaces it, and each
            // later one is appended on a new line. For example, items giving 'A', the default,
            // then 'B' yield 'A' and 'B' on two lines.
            output.TotalResult = DefaultResult;
            foreach (var inspectionItem in Items)
            {
                // Each item receives this inspector's DefaultResult as its non-match value, which
                // is what lets the comparison below tell matches apart.
                var itemOutput = inspectionItem.Evaluate(taskOutput, DefaultResult);

                // Disabled items return null and are left out of ItemOutputs.
                if(itemOutput != null)
                {
                    if(itemOutput.Result != DefaultResult)
                    {
                        if(output.TotalResult == DefaultResult)
                        {
                            output.TotalResult = itemOutput.Result;
                        }
                        else
                        {
                            output.TotalResult += "\n" + itemOutput.Result;
                        }
                    }
                    itemOutputs.Add(itemOutput);
                }
            }
            output.ItemOutputs = itemOutputs;
            return output;
        }

        public void AppendItem(ITaskInspectionItem item)
        {
            if(item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            // Assigns the smallest positive id not yet used by an item, so ids stay unique after
            // removals.
            for (int id = 1; id < int.MaxValue; id++)
            {
                if(InnerItems.Any(innerItem => innerItem.Id == id))
                {
                    continue;
                }
                item.Id = id;
                InnerItems.Add(item);
                return;
            }
            throw new NotSupportedException();
        }

        public void RemoveItem(ITaskInspectionItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            if (InnerItems.Contains(item))
            {
                InnerItems.Remove(item);
            }
        }

        public void UpItem(ITaskInspectionItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            int index = InnerItems.IndexOf(item);
            // An item that is first or absent stays in place; otherwise it moves before its
            // predecessor.
            if (index <= 0)
            {
                return;
            }
            InnerItems.Remove(item);
            InnerItems.Insert(index - 1, item);
        }

        public void DownItem(ITaskInspectionItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            int index = InnerItems.IndexOf(item);
            // An item that is last or absent stays in place; otherwise it moves after its
            // successor, which shifted to index on removal.
            if (index < 0 || index >= InnerItems.Count - 1)
            {
                return;
            }
            InnerItems.Remove(item);
            InnerItems.Insert(index + 1, item);
        }
    }
}
