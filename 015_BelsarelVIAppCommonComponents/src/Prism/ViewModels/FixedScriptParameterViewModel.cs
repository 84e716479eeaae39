using Prism.Mvvm;
using System;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// 固定パラメータの ViewModel
    /// </summary>
    public class FixedScriptParameterViewModel : BindableBase
    {
        /// <summary>
        /// パラメータ名
        /// </summary>
        private string parameterName;
        /// <summary>
        /// パラメータ名
        /// </summary>
        public string ParameterName => this.parameterName;
        /// <summary>
        /// パラメータ値
        /// </summary>
        private string parameterValue;
        /// <summary>
        /// パラメータ値
        /// </summary>
        public string ParameterValue
        {
            get { return this.parameterValue; }
            set
            {
                SetProperty(ref this.parameterValue, value);
                // Changed fires on every assignment, even when the value is equal and SetProperty
                // raised no notification.
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// パラメータ値変更時処理
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="parameterName">パラメータ名</param>
        /// <param name="parameterValue">パラメータ値</param>
        public FixedScriptParameterViewModel(string parameterName, string parameterValue)
        {
            this.parameterName = parameterName;
            // The fields are set directly, so construction raises neither PropertyChanged nor
            // Changed.
            this.parameterValue = parameterValue;
        }
    }
}
