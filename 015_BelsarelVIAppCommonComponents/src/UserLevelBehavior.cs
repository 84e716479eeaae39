/*
 * Shows or collapses the attached element by comparing the current UserLevel with ValidUserLevel,
 * the level the element is meant for. Changes to either dependency property and the element's
 * Loaded event all run Check, which sets Visibility from the pair. Loaded covers values set before
 * attachment, when AssociatedObject was still null and Check returned early.
 */
using Belsarel.VI.App.Common.Components;

using Microsoft.Xaml.Behaviors;

using System.Windows;

namespace Belsarel.VI.App.Common.Components
{
    public class UserLevelBehavior : Behavior<FrameworkElement>
    {
        #region 依存プロパティ

        /// <summary>ユーザーレベルの依存プロパティ</summary>
        public static readonly DependencyProperty UserLevelProperty
            = DependencyProperty.Register(nameof(UserLevel), typeof(UserLevel), typeof(UserLevelBehavior), new PropertyMetadata(UserLevel.Normal, (sender, e) =>
            {
                // Defaults to Normal, which is the case in Check that shows the fewest elements.
                if (sender is UserLevelBehavior behavior) behavior.Check();
            }));

        /// <summary>有効なユーザーレベル（この設定に合致した時に表示される）の依存プロパティ</summary>
        public static readonly DependencyProperty ValidUserLevelProperty
         = DependencyProperty.Register(nameof(ValidUserLevel), typeof(UserLevel), typeof(UserLevelBehavior), new PropertyMetadata(UserLevel.Expert, (sender, e) =>
         {
             // ValidUserLevel defaults to Expert, so with both defaults (Normal and Expert) the
             // element starts collapsed.
             if (sender is UserLevelBehavior behavior) behavior.Check();
         }));

        #endregion


        #region プロパティ

        /// <summary>
        /// ユーザーレベルを取得、設定する。
        /// </summary>
        public UserLevel UserLevel
        {
            get { return (UserLevel)GetValue(UserLevelProperty); }
            set { SetValue(UserLevelProperty, value); }
        }

        /// <summary>
        /// 有効なユーザーレベルを取得、設定する。
        /// </summary>
        public UserLevel ValidUserLevel
        {
            get { return (UserLevel)GetValue(ValidUserLevelProperty); }
            set { SetValue(ValidUserLevelProperty, value); }
        }

        #endregion


        #region メソッド

        /// <summary>
        /// オブジェクトが結合されたとき発生します。
        /// </summary>
        protected override void OnAttached()
        {
            // Loaded re-runs Check once the element has loaded, picking up values set earlier.
            AssociatedObject.Loaded += Loaded;

            base.OnAttached();
        }

        /// <summary>
        /// オブジェクトが結合解除されたとき発生します。
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= Loaded;

            base.OnDetaching();
        }


        /// <summary>
        /// 画面が読み込まれたとき
        /// </summary>
        private void Loaded(object sender, RoutedEventArgs e)
        {
            Check();
        }

        /// <summary>
        /// 表示の確認
        /// </summary>
        private void Check()
        {
            if (AssociatedObject == null) return;

            // Normal shows only elements whose ValidUserLevel is Normal, Expert shows Normal and
            // Expert ones, and Develop shows all. A level matching none of these cases leaves
            // Visibility unchanged.
            switch (UserLevel)
            {
                //初級者モードにして欲しい場合
                case UserLevel.Normal:

                    //初級者モードならば表示
                    if (ValidUserLevel == UserLevel.Normal)
                    {
                        AssociatedObject.Visibility = Visibility.Visible;
                    }

                    //そうでなければ非表示
                    else
                    {
                        AssociatedObject.Visibility = Visibility.Collapsed;
                    }

                    break;

                //上級者モードにして欲しい場合
                case UserLevel.Expert:

                    //初級者、上級者モードならば表示
                    if (ValidUserLevel == UserLevel.Normal || ValidUserLevel == UserLevel.Expert)
                    {
                        AssociatedObject.Visibility = Visibility.Visible;
                    }
                    //そうでなければ非表示
                    else
                    {
                        // Example: UserLevel Expert with ValidUserLevel Develop lands here.
                        AssociatedObject.Visibility = Visibility.Collapsed;
                    }
                    break;

                // 開発者モードならば表示
                case UserLevel.Develop:
                    // ValidUserLevel is not consulted at all for Develop.
                    AssociatedObject.Visibility = Visibility.Visible;
                    break;
            }
        }

        #endregion
    }
}
