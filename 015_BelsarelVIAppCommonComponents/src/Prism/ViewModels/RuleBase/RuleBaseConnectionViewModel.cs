/*
 * RuleBaseConnectionViewModel backs the connection screen. On each navigation it takes the task
 * data, the block list and the editable flag from the navigation parameters and exposes them as
 * bindable properties. The canvas view model sends exactly these keys when it navigates its region
 * to "ConnectionView". No other logic is present, and leaving the screen does nothing.
 */
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.Core.Prediction.Image;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase
{
    /// <summary>
    /// 結線画面のViewModelです。
    /// </summary>
    public class RuleBaseConnectionViewModel : BindableBase,
        INavigationAware
    {

        #region フィールド
        /// <summary>
        /// 処理情報を取得もしくは設定します。
        /// </summary>
        private TaskData taskData;

        /// <summary>
        /// ルールベースのブロック一覧を取得もしくは設定します。
        /// </summary>
        private Model.RuleBase.RuleBaseBlockList ruleBaseBlockList;

        /// <summary>
        /// 編集可能か否かを取得もしくは設定します。
        /// </summary>
        private bool isEditable;
        #endregion




        #region プロパティ
        /// <summary>
        /// パラメータ用のキー 編集可能か否か
        /// </summary>
        public const string IsEditableParameter = "IsEditableParameter";


        /// <summary>
        /// 処理情報を取得もしくは設定します。
        /// </summary>
        public TaskData TaskData
        {
            get => this.taskData;

            set => this.SetProperty(ref this.taskData, value);
        }

        /// <summary>
        /// ルールベースのブロック一覧を取得もしくは設定します。
        /// </summary>
        public Model.RuleBase.RuleBaseBlockList RuleBaseBlockList
        {
            get => this.ruleBaseBlockList;

            set => this.SetProperty(ref this.ruleBaseBlockList, value);
        }

        /// <summary>
        /// 編集可能か否かを取得もしくは設定します。
        /// </summary>
        public bool IsEditable
        {
            get => this.isEditable;

            set => this.SetProperty(ref this.isEditable, value);
        }
        #endregion

        #region コンストラクタ

        /// <summary>
        /// 結線画面のViewModelのコンストラクタです。
        /// </summary>
        public RuleBaseConnectionViewModel()
        {
        }

        #endregion


        #region INavigationAwareの実装
        /// <summary>
        /// ナビゲーション実施後の呼び出し処理です。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテキスト</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The task data and the block list are the same object references the sender passed
            // in, not copies.
            this.TaskData = navigationContext?.Parameters.GetValue<TaskData>("TaskData");

            this.RuleBaseBlockList = navigationContext?.Parameters.GetValue<Model.RuleBase.RuleBaseBlockList>("RuleBaseBlockList");

            // The fallback to true applies only when navigationContext is null.
            this.IsEditable = navigationContext?.Parameters.GetValue<bool>(IsEditableParameter) ?? true;
        }

        /// <summary>
        /// ナビゲーション対象であるかを判定します。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテキスト</param>
        /// <returns>ナビゲーション対象であるか否か</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this instance, so each navigation overwrites the
            // three properties.
            return true;
        }

        /// <summary>
        /// ナビゲーション実施前の呼び出し処理です。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテキスト</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion
    }
}
