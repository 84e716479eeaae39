using System.Windows;

using UserControl=System.Windows.Controls.UserControl;
using WindowsForms=System.Windows.Forms;

namespace Belsarel.VI.App.Common.Components {
    /// <summary>
    /// フォルダ選択ダイアログに使用するボタンです。
    /// </summary>
    public partial class FolderSelectButton: UserControl {
        /// <summary>
        /// ボタンの表示を表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.Register("ButtonContent", typeof(FrameworkElement), typeof(FolderSelectButton), new PropertyMetadata(null));

        /// <summary>
        /// 説明文を表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(FolderSelectButton), new PropertyMetadata(""));
        /// <summary>
        /// 規定フォルダパスを表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty DefaultFolderPathProperty = DependencyProperty.Register("DefaultFolderPath", typeof(string), typeof(FolderSelectButton), new PropertyMetadata(""));
        /// <summary>
        /// 選択パスを表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty SelectedPathProperty = DependencyProperty.Register("SelectedPath", typeof(string), typeof(FolderSelectButton), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// 新規フォルダボタンを表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty ShowNewFolderButtonProperty = DependencyProperty.Register("ShowNewFolderButton", typeof(bool), typeof(FolderSelectButton), new PropertyMetadata(true));

        // Using a DependencyProperty as the backing store for ButtonContent.This enables animation, styling, binding, etc...
        /// <summary>
        /// ボタンコンテンツを表します。
        /// </summary>
        public FrameworkElement ButtonContent {
            get { return (FrameworkElement)GetValue(ButtonContentProperty);}
            set { SetValue(ButtonContentProperty, value);}
        }

        // Using a DependencyProperty as the backing store for Description.This enables animation, styling, binding, etc...
        /// <summary>
        /// 説明文を表します。
        /// </summary>
        public string Description {
            get { return (string)GetValue(DescriptionProperty);}
            set { SetValue(DescriptionProperty, value);}
        }

        // Using a DependencyProperty as the backing store for DefaultFolderPath.This enables animation, styling, binding, etc...
        /// <summary>
        /// 規定フォルダパスを表します。
        /// </summary>
        public string DefaultFolderPath {
            get { return (string)GetValue(DefaultFolderPathProperty);}
            set { SetValue(DefaultFolderPathProperty, value);}
        }

        // Using a DependencyProperty as the backing store for SelectedPath.This enables animation, styling, binding, etc...
        /// <summary>
        /// 選択パスを表します。
        /// </summary>
        public string SelectedPath {
            get { return (string)GetValue(SelectedPathProperty);}
            set { SetValue(SelectedPathProperty, value);}
        }

        // Using a DependencyProperty as the backing store for ShowNewFolderButton.This enables animation, styling, binding, etc...
        /// <summary>
        /// 新規フォルダボタンを表します。
        /// </summary>
        public bool ShowNewFolderButton {
            get { return (bool)GetValue(ShowNewFolderButtonProperty);}
            set { SetValue(ShowNewFolderButtonProperty, value);}
        }

        /// <summary>
        /// FolderSelectButton の新しいインスタンスを初期化します。
        /// </summary>
        public FolderSelectButton() {
            InitializeComponent();
        }

        /// <summary>
		/// フォルダ選択ダイアログに使用するボタンがクリックされたときの処理を行います。
		/// </summary>
		/// <param name="sender">対象のインスタンス。</param>
		/// <param name="e">イベントのデータを格納している <see cref="RoutedEventArgs"/>。</param>
		private void _Button_Click(object sender, RoutedEventArgs e) {
			// The dialog is created per click and disposed by the using block. ShowDialog has no
			// owner and blocks until closed.
			using(var dialog = new WindowsForms.FolderBrowserDialog()) {
                dialog.Description = this.Description;
                // FolderBrowserDialog.SelectedPath is both the start folder and the result. It is
                // seeded from DefaultFolderPath, not from the bound SelectedPath. So reopening
                // starts at DefaultFolderPath again rather than at the last choice, unless the
                // caller binds both to the same value.
                dialog.SelectedPath = this.DefaultFolderPath;
                // Defaults to true, so the dialog offers creating a folder unless a binding turns
                // it off.
                dialog.ShowNewFolderButton = this.ShowNewFolderButton;

                // Cancel keeps the previous SelectedPath. Its initial value is the empty string,
                // not null.
                if(dialog.ShowDialog() == WindowsForms.DialogResult.OK) {
                    // SelectedPath binds two-way by default, so a binding without an explicit Mode
                    // still writes the chosen folder back to the source.
                    this.SelectedPath = dialog.SelectedPath;
                }
            }
		}
	}
}
