/*
 * Holds a fixed pairing of a BackgroundType with its display name for binding. Both values are set
 * once in the constructor and never change, so no change notification is ever raised despite the
 * BindableBase base.
 */
using Belsarel.VI.App.Common.Components.Model.Background;
using Prism.Mvvm;
using System;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// 背景の種類の情報を保持するビューモデルを示します。
    /// </summary>
    public class BackgroundTypeViewModel:BindableBase
    {
        /*
         *プロパティ
         */
        /// <summary>
        /// 背景の種類を取得します。
        /// </summary>
        public BackgroundType Type
        {
            get { return type; }
        }
        private readonly BackgroundType type;

        /// <summary>
        /// 背景の種類の名前を取得します。
        /// </summary>
        public string Name
        {
            get { return name; }
        }
        private readonly string name;



        /*
         *コンストラクタ
         */
        #region コンストラクタ
        /// <summary>
        /// <see cref="BackgroundTypeViewModel"/>のインスタンスを初期化します。
        /// </summary>
        /// <param name="type">背景の種類。</param>
        /// <param name="name">背景の種類の名称。</param>
        public BackgroundTypeViewModel(BackgroundType type, string name)
        {
            // Both arguments are stored as given; name is not checked for null.
            this.type = type;
            this.name = name;
        }
        #endregion
    }
}
