using Prism.Commands;
using Prism.Mvvm;
using System;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// 非表示パラメータ名の ViewModel
    /// </summary>
    public class HiddenNameViewModel : BindableBase
    {
        /// <summary>
        /// パラメータ名
        /// </summary>
        private string name;
        /// <summary>
        /// パラメータ名
        /// </summary>
        public string Name => this.name;
        /// <summary>
        /// 削除時処理
        /// </summary>
        public event EventHandler Deleted;

        /// <summary>
        /// 削除コマンド
        /// </summary>
        public DelegateCommand DeletedCommand { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="name">パラメータ名</param>
        public HiddenNameViewModel(string name)
        {
            this.name = name;
            // The command only raises Deleted; removing the name is left to whoever handles the
            // event.
            this.DeletedCommand = new DelegateCommand(() => Deleted?.Invoke(this, EventArgs.Empty));
        }
    }
}
