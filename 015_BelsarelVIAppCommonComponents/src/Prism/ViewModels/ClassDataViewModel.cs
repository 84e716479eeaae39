/*
 * Wraps a ClassData for display together with a score. The constructor copies the class name and
 * color and stores the score, and ClassColor keeps a WPF SolidColorBrush in step with the
 * System.Drawing color. IsFixedDisplay raises its own IsFixedDisplayPropertyChanged event as well
 * as PropertyChanged, so listeners can react to that flag alone. NotifyPropertyChanged lets code
 * in the same assembly raise PropertyChanged by name, for instance after writing the internal
 * isFixedDisplay field, which bypasses the setter.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using Prism.Mvvm;
using Color = System.Drawing.Color;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// クラスデータのビューモデルを示します。
    /// </summary>
    public class ClassDataViewModel : BindableBase
    {
        /*********************************
        *イベント
        *********************************/
        /// <summary>
        /// <see cref="IsFixedDisplay"/>が設定されたときに発生します。
        /// </summary>
        public event EventHandler IsFixedDisplayPropertyChanged;



        /*********************************
        *プロパティ
        *********************************/
        #region ClassName
        /// <summary>
        /// クラス名を示します。
        /// </summary>
        public string ClassName
        {
            get { return className; }
            set { SetProperty(ref className, value); }
        }
        private string className;
        #endregion

        #region ClassColor
        /// <summary>
        /// クラスの表示色を取得または設定します。
        /// </summary>
        public Color ClassColor
        {
            get { return classColor; }
            set
            {
                // The result of SetProperty is ignored, so the brush is rebuilt and
                // ClassColorBrush is announced on every assignment, even one that repeats the
                // current color.
                SetProperty(ref classColor, value);

                // ClassColorBrush is a plain auto-property that raises no notification, hence the
                // explicit RaisePropertyChanged below.
                ClassColorBrush = new SolidColorBrush(ColorConverter.ToMediaColor(classColor));

                //メディア色で通知する。
                RaisePropertyChanged(nameof(ClassColorBrush));
            }
        }
        private Color classColor;
        #endregion

        #region Score
        /// <summary>
        /// スコアを取得または設定します。
        /// </summary>
        public double Score
        {
            get { return score; }
            set { SetProperty(ref score, value); }
        }
        private double score;
        #endregion

        #region IsFixedDisplay
        /// <summary>
        /// 表示を固定するかを示す値を取得または設定します。
        /// </summary>
        public bool IsFixedDisplay
        {
            get { return isFixedDisplay; }
            set
            {
                SetProperty(ref isFixedDisplay, value);
                // Fires on every assignment, including one that leaves the value unchanged, and
                // after PropertyChanged for the flag.
                IsFixedDisplayPropertyChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Internal, so code in the assembly can change the flag without raising either
        /// notification.
        /// </summary>
        internal bool isFixedDisplay;
        #endregion

        #region ClassColorBrush
        /// <summary>
        /// クラスの表示色のブラシを取得または設定します。
        /// </summary>
        public SolidColorBrush ClassColorBrush { get; set; }
        #endregion



        /*********************************
        *メンバ変数
        *********************************/
        private ClassData classData;



        /*********************************
        *コンストラクタ
        *********************************/
        /// <summary>
        /// <see cref="ClassDataViewModel"/>のインスタンスを初期化します。
        /// </summary>
        /// <param name="classData">画像分類対象クラスデータ。</param>
        /// <param name="score">スコア。</param>
        public ClassDataViewModel(ClassData classData, double score)
        {
            this.classData = classData ?? throw new ArgumentNullException(nameof(classData));

            ClassName = this.classData.ClassName;
            // Assigned through the setter, so the brush already exists when construction finishes.
            ClassColor = this.classData.ClassColor;
            Score = score;
        }



        /*********************************
        *メソッド
        *********************************/
        /// <summary>
        /// 指定したプロパティの変更を通知します。
        /// </summary>
        /// <param name="propertyName">プロパティ名。</param>
        internal void NotifyPropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
    }
}
