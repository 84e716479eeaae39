using System;
using System.Threading.Tasks;
using System.Windows;

using UserControl=System.Windows.Controls.UserControl;
using WindowsForms=System.Windows.Forms;
using Collections=System.Collections.Generic;

namespace Belsarel.VI.App.Common.Components {
    /// <summary>
    /// ファイル選択ダイアログに使用するボタンです。
    /// </summary>
    public partial class FileSelectButton: UserControl {
        /// <summary>
        /// ボタンの表示を表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.Register("ButtonContent", typeof(FrameworkElement), typeof(FileSelectButton), new PropertyMetadata(null));

        /// <summary>
        /// 表示タイトルを表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(FileSelectButton), new PropertyMetadata(null));
        /// <summary>
        /// 複数選択のオプションを表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty MultiSelectProperty = DependencyProperty.Register("MultiSelect", typeof(bool), typeof(FileSelectButton), new PropertyMetadata(false));
        /// <summary>
        /// 規定フォルダパスを表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty DefaultFolderPathProperty = DependencyProperty.Register("DefaultFolderPath", typeof(string), typeof(FileSelectButton), new PropertyMetadata(""));
        /// <summary>
        /// 規定ファイル名を表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty DefaultFileNameProperty = DependencyProperty.Register("DefaultFileName", typeof(string), typeof(FileSelectButton), new PropertyMetadata(""));
        /// <summary>
        /// フィルタ文字列を表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(FileSelectButton), new PropertyMetadata(null));
        /// <summary>
        /// 選択ファイルリストを表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty SelectedFilesProperty = DependencyProperty.Register("SelectedFiles", typeof(Collections::IReadOnlyList<string>), typeof(FileSelectButton), new FrameworkPropertyMetadata(new Collections::List<string>(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// 存在確認を表す DependencyProperty です。
        /// </summary>
        public static readonly DependencyProperty CheckFileExistsProperty = DependencyProperty.Register("CheckFileExists", typeof(bool), typeof(FileSelectButton), new PropertyMetadata(true));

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

        // Using a DependencyProperty as the backing store for MultiSelect.This enables animation, styling, binding, etc...
        /// <summary>
        /// 複数選択のオプションを表します。
        /// </summary>
        public bool MultiSelect {
            get { return (bool)GetValue(MultiSelectProperty);}
            set { SetValue(MultiSelectProperty, value);}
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
        /// フィルタ文字列を表します。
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
        /// FileSelectButton の新しいインスタンスを初期化します。
        /// </summary>
        public FileSelectButton() {
            InitializeComponent();            
        }

        /// <summary>
		/// ファイル選択ダイアログに使用するボタンがクリックされたときの処理を行います。
		/// </summary>
		/// <param name="sender">対象のインスタンス。</param>
		/// <param name="e">イベントのデータを格納している EventArgs。</param>
		private void _Button_Click(object sender, RoutedEventArgs e) {
			using(var dialog = new WindowsForms.OpenFileDialog()) {
                dialog.Title = this.Title;
                dialog.InitialDirectory = this.DefaultFolderPath;
                // MultiSelect defaults to false, so FileNames then holds exactly one path.
                dialog.Multiselect = this.MultiSelect;
                dialog.Filter = this.Filter;
                dialog.FileName = this.DefaultFileName;
                // The key sending below only runs when a default file name is given. With an empty
                // name the dialog opens as is.
                if(!string.IsNullOrEmpty(dialog.FileName)) {
                    // ShowDialog below blocks the UI thread until the dialog closes. So the wait
                    // runs on a pool thread and the keys are queued back to the UI thread with
                    // BeginInvoke. The 100 ms is a fixed delay, not a signal that the dialog is
                    // open. The task is not awaited, and nothing else happens if the keys arrive
                    // later.
                    Task.Run(()=> {
                        // ファイルパス（DefaultFileName）がセットされている場合、
                        // ファイル選択ダイアログで「HOME」、「SHIFT + END」を送信し、
                        // ファイル名欄をすべて選択状態にする。
                        System.Threading.Thread.Sleep(100);
                        this.Dispatcher.BeginInvoke(new Action(()=> {
                            // "{HOME}" moves the caret to the start of the field and "+{END}" is
                            // Shift+End, which selects up to the end. The keys go to whichever
                            // window is active at that moment. SendWait returns after they have
                            // been processed.
                            WindowsForms.SendKeys.SendWait("{HOME}+{END}");
                        }));
                    });
                }
                // As with the save button, CheckFileExists defaults to true, so only existing
                // files can be chosen unless a binding turns it off.
                dialog.CheckFileExists = this.CheckFileExists;

                // Cancel leaves SelectedFiles unchanged. An empty list therefore means "nothing
                // chosen yet", not "cancelled".
                if(dialog.ShowDialog() == WindowsForms.DialogResult.OK) {
                    // A fresh list is assigned so the two-way binding sees a new value and the
                    // shared default list is never changed. With MultiSelect on, e.g. choosing
                    // a.png and b.png gives two full paths in the order FileNames reports them.
                    this.SelectedFiles = new Collections::List<string>(dialog.FileNames);
                }
            }
		}
    }
}
