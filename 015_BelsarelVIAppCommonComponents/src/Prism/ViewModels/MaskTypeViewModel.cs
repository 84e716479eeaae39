using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Prism.Mvvm;
using System;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// マスク種類の ViewModel
    /// </summary>
    public class MaskTypeViewModel : BindableBase
    {
        /// <summary>
        /// マスク種類
        /// </summary>
        private readonly MaskType type;
        /// <summary>
        /// マスク種類
        /// </summary>
        public MaskType Type => this.type;

        /// <summary>
        /// マスク種類名
        /// </summary>
        private readonly string name;
        /// <summary>
        /// マスク種類名
        /// </summary>
        public string Name => this.name;

        /// <summary>
        /// インデックス番号
        /// </summary>
        public int Index => (int)this.type;

        /// <summary>
        /// base を使わないように
        /// </summary>
        private MaskTypeViewModel() { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="type">マスク種類</param>
        /// <param name="name">マスク種類名</param>
        public MaskTypeViewModel(MaskType type, string name)
        {
            // Type and name never change after construction; Index is the numeric value of Type,
            // so a type whose value is 2 gives Index 2.
            this.type = type;
            this.name = name;
        }
    }
}
