/*
 * Wraps one task together with its runtime device settings for editing. DeviceName and BatchSize
 * read and write straight through to the wrapped config. The two IsSelectable flags tell the view
 * which of those values the task's type allows the user to change. Children holds nested wrappers
 * of the same type.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using System;
using System.Collections.Generic;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// タスクを表す Model クラスの要素のラッパクラスです
    /// </summary>
    public class RuntimeDeviceTaskConfigViewModel : TaskViewModel
    {
        /// <summary>
        /// 実行デバイス名を変更可能かを表します
        /// </summary>
        public bool IsSelectableDeviceName
        {
            // False for script tasks and for any task whose category is rule-base. Every other
            // task type may pick a device.
            get => Entity.TaskType != TaskType.Script && Entity.TaskType.GetCategory() != TaskCategory.RuleBase;
        }


        private string _DeviceName;
        /// <summary>
        /// 実行デバイス名
        /// </summary>
        public string DeviceName
        {
            // The getter always reads the config. _DeviceName only gives SetProperty a value to
            // compare against, so assigning the same value twice writes the config both times but
            // raises only one notification.
            get => runtimeDeviceTaskConfig.DeviceName;
            set
            {
                runtimeDeviceTaskConfig.DeviceName = value;
                SetProperty(ref _DeviceName, value);
            }
        }


        private IReadOnlyCollection<string> _AvailableDeviceNames;
        /// <summary>
        /// 選択可能な実行デバイス名一覧を取得／設定します
        /// </summary>
        public IReadOnlyCollection<string> AvailableDeviceNames
        {
            get => _AvailableDeviceNames;
            set => SetProperty(ref _AvailableDeviceNames, value);
        }


        /// <summary>
        /// バッチ サイズを変更可能かを表します
        /// </summary>
        public bool IsSelectableBatchSize
        {
            // Only the rule-base category blocks this. Unlike the device name, script tasks can
            // still change their batch size.
            get => Entity.TaskType.GetCategory() != TaskCategory.RuleBase;
        }


        private uint _BatchSize;
        /// <summary>
        /// バッチ サイズを取得／設定します。
        /// </summary>
        public uint BatchSize
        {
            get => runtimeDeviceTaskConfig.BatchSize;
            set
            {
                // As with DeviceName, the config is written first and the field exists only to
                // drive change notification.
                runtimeDeviceTaskConfig.BatchSize = value;
                SetProperty(ref _BatchSize, value);
            }
        }


        /// <summary>
        /// Starts empty and is never replaced. It is a plain list, so adding or removing entries
        /// raises no collection-changed event for the view.
        /// </summary>
        private IList<RuntimeDeviceTaskConfigViewModel> _Children = new List<RuntimeDeviceTaskConfigViewModel>();
        /// <summary>
        /// このタスクの子要素を表します
        /// </summary>
        public IList<RuntimeDeviceTaskConfigViewModel> Children => _Children;


        private readonly RuntimeDeviceTaskConfig runtimeDeviceTaskConfig;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RuntimeDeviceTaskConfigViewModel(
            TaskData taskData,
            RuntimeDeviceTaskConfig runtimeDeviceTaskConfig
            ) : base(taskData)
        {
            // A null config throws, while taskData is passed on to the base class.
            this.runtimeDeviceTaskConfig = runtimeDeviceTaskConfig ?? throw new ArgumentNullException(nameof(runtimeDeviceTaskConfig));
        }
    }
}
