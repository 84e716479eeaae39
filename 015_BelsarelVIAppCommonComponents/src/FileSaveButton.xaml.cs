using System;

using System.Windows;
using System.Windows.Forms;

using UserControl=System.Windows.Controls.UserControl;
using Collections=System.Collections.Generic;

namespace Belsarel.VI.App.Common.Components {
    /// <summary>
    /// ファイル保存ダイアログに使用するボタンです。
    /// </summary>
    public partial class FileSaveButton: UserControl {
        /// <summary>
        /// ボタンの表示を表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.Register("ButtonContent", typeof(FrameworkElement), typeof(FileSaveButton), new PropertyMetadata(null));

        /// <summary>
        /// 表示タイトルを表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(FileSaveButton), new PropertyMetadata(null));
        /// <summary>
        /// 規定フォルダパスを表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty DefaultFolderPathProperty = DependencyProperty.Register("DefaultFolderPath", typeof(string), typeof(FileSaveButton), new PropertyMetadata(""));
        /// <summary>
        /// 規定ファイル名を表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty DefaultFileNameProperty = DependencyProperty.Register("DefaultFileName", typeof(string), typeof(FileSaveButton), new PropertyMetadata(""));
        /// <summary>
        /// フィルター文字列を表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(FileSaveButton), new PropertyMetadata(null));
        /// <summary>
        /// 選択ファイルリストを表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty SelectedFilesProperty = DependencyProperty.Register("SelectedFiles", typeof(Collections::IReadOnlyList<string>), typeof(FileSaveButton), new FrameworkPropertyMetadata(new Collections::List<string>(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// 存在確認を表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty CheckFileExistsProperty = DependencyProperty.Register("CheckFileExists", typeof(bool), typeof(FileSaveButton), new PropertyMetadata(false));

        // Using a DependencyProperty as the backing store for ButtonContent.This enables animation, styling, binding, etc...
        /// <summary>
        /// ボタンコンテンツを表します。
        /// </summary>
        public FrameworkElement ButtonContent {
            get { return (FrameworkElement)GetValue(ButtonContentProperty);}
            set { SetValue(ButtonContentProperty, value);}
        }

        // Using a DependencyProperty as the backing store for Title.This enables animation, styling, binding, etc...
        /// <summary>
        /// 表示タイトルを表します。
        /// </summary>
        public string Title {
            get { return (string)GetValue(TitleProperty);}
            set { SetValue(TitleProperty, value);}
        }

        // Using a DependencyProperty as the backing store for DefaultFolderPath.This enables animation, styling, binding, etc...
        /// <summary>
        /// 規定フォルダパスを表します。
        /// </summary>
        public string DefaultFolderPath {
            get { return (string)GetValue(DefaultFolderPathProperty);}
            set { SetValue(DefaultFolderPathProperty, value);}
        }

        // Using a DependencyProperty as the backing store for DefaultFileName.This enables animation, styling, binding, etc...
        /// <summary>
        /// 規定ファイル名を表します。
        /// </summary>
        public string DefaultFileName {
            get { return (string)GetValue(DefaultFileNameProperty);}
            set { SetValue(DefaultFileNameProperty, value);}
        }

        // Using a DependencyProperty as the backing store for Filter.This enables animation, styling, binding, etc...
        /// <summary>
        /// フィルター文字列を表します。
        /// </summary>
        public string Filter {
            get { return (string)GetValue(FilterProperty);}
            set { SetValue(FilterProperty, value);}
        }

        // Using a DependencyProperty as the backing store for SelectedFiles.This enables animation, styling, binding, etc...
        /// <summary>
        /// 選択ファイルリストを表します。
        /// </summary>
        public Collections::IReadOnlyList<string> SelectedFiles {
            // Until the first OK this returns the shared default empty list. Callers should treat
            // it as read-only and never cast it back to List<string> to add items.
            get { return (Collections::IReadOnlyList<string>)GetValue(SelectedFilesProperty);}
            set { SetValue(SelectedFilesProperty, value);}
        }

        // Using a DependencyProperty as the backing store for CheckFileExists.This enables animation, styling, binding, etc...
        /// <summary>
        /// 存在確認を表します。
        /// </summary>
        public bool CheckFileExists {
            get { return (bool)GetValue(CheckFileExistsProperty);}
            set { SetValue(CheckFileExistsProperty, value);}
        }

        /// <summary>
        /// FileSaveButton の新しいインスタンスを初期化します。
        /// </summary>
        public FileSaveButton() {
            InitializeComponent();
        }

        /// <summary>
		/// ファイル保存ダイアログに使用するボタンがクリックされたときの処理を行います。
		/// </summary>
		/// <param name="sender">対象のインスタンス。</param>
		/// <param name="e">イベントのデータを格納している EventArgs。</param>
		private void _Button_Click(object sender, RoutedEventArgs e) {
			// The dialog is created per click and disposed by the using block. ShowDialog is given
			// no owner and blocks this thread until the user closes the dialog.
			using(var dialog = new System.Windows.Forms.SaveFileDialog()) {
                dialog.Title = this.Title;
                dialog.InitialDirectory = this.DefaultFolderPath;
                dialog.Filter = this.Filter;
                dialog.FileName = this.DefaultFileName;
                // CheckFileExists defaults to false here, like a plain SaveFileDialog. Only when
                // a binding sets it to true does the dialog accept just names of files that already
                // exist.
                dialog.CheckFileExists = this.CheckFileExists;

                // Cancel or close leaves SelectedFiles untouched, so a bound source keeps its
                // previous value.
                if(dialog.ShowDialog() == DialogResult.OK) {
                    // A new list is assigned instead of changing the current one. This way the
                    // property value really changes and BindsTwoWayByDefault pushes it back to the
                    // source. It also keeps the default list from the metadata unmodified, since
                    // that one instance is shared by every FileSaveButton. A save dialog yields a
                    // single name, so the list holds one path, e.g. ["C:\\work\\result.csv"].
                    this.SelectedFiles = new Collections::List<string>(dialog.FileNames);
                }
            }
		}
	}
}
