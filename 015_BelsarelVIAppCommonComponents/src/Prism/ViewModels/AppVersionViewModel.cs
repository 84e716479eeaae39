/*
 * Backs the version dialog. AppVersionParameter carries display values, links and the log folder
 * in, and AppVersionViewModel shows them together with license details read from LicenseManager.
 * OnDialogOpened fills the view model from the dialog parameters, including a UserLevel and a
 * package-update flag, and Close writes the chosen UserLevel and that flag back into the dialog
 * result. User levels are kept as a map from localized display strings to UserLevel values, so the
 * view works with strings while results carry enum values. Other actions run from commands or
 * setters: opening the contact and forum links through the shell, running the license wizard and
 * then validating again, and zipping the log folder to a file the user chooses.
 */
using Belsarel.VI.App.Common.Components.Common;
using Belsarel.VI.App.Common.Components.Model.Licensing;
using Belsarel.VI.Core.Licensing;
using Belsarel.VI.Core.Package;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Serialization;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Globalization;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// バージョンウィンドウのアプリケーションパラメータを示します。
    /// </summary>
    public class AppVersionParameter
    {
        /*********************************
        *プロパティ
        *********************************/
        #region AppIconImage
        /// <summary>
        /// アプリケーションのアイコンイメージを示します。
        /// </summary>
        public BitmapSource AppIconImage { get; set; }
        #endregion

        #region AppName
        /// <summary>
        /// アプリケーション名を示します。
        /// </summary>
        public string AppName { get; set; } = "";
        #endregion
        
        #region VersionText
        /// <summary>
        /// アプリケーションのバージョンを示します。
        /// </summary>
        public string VersionText { get; set; } = "";
        #endregion

        #region LicenseInformationVisibility
        /// <summary>
        /// アプケーションのライセンス情報のパネル表示状態を示します。
        /// </summary>
        /// <remarks>ライセンスが存在しない場合、<see cref="Visibility.Collapsed"/>を設定してください。</remarks>
        public Visibility LicenseInformationVisibility { get; set; } = Visibility.Collapsed;
        #endregion

        #region AllowTrial
        /// <summary>
        /// アプリケーションの試用が可能かを決定する値を示します。
        /// </summary>
        public bool AllowTrial { get; set; }
        #endregion

        #region ContactUsLink
        /// <summary>
        /// 問い合わせ先のリンクを示します。
        /// </summary>
        /// <remarks>null を指定したり、空文字列を指定すると、UIのボタンが非表示になります。</remarks>
        public string ContactUsLink { get; set; }
        #endregion

        #region ForumLink
        /// <summary>
        /// コミュニティへのリンクを示します。
        /// </summary>
        /// <remarks>null を指定したり、空文字列を指定すると、UIのボタンが非表示になります。</remarks>
        public string ForumLink { get; set; }
        #endregion

        #region LogDirectoryPath
        /// <summary>
        /// ログデータのディレクトリパスを示します。
        /// </summary>
        public string LogDirectoryPath { get; set; }
        #endregion
    }



    /// <summary>
    /// バージョンウィンドウのビューモデルを示します。
    /// </summary>
    public class AppVersionViewModel : DialogWindowViewModel
    {
        /*
         *定数
         */
        #region パブリック定数
        /// <summary>
        /// ユーザレベルを指定するためのキーを示します。
        /// </summary>
        /// <remarks>
        /// <see cref="UserLevel"/>型の値を取得します。
        /// </remarks>
        public const string UserLevelKey = "UserLevelKey";

        /// <summary>
        /// パッケージ更新の確認をするかを指定するためのキーを示します。
        /// </summary>
        /// <remarks>
        /// bool型の値を取得します。戻り値がtrueだった場合、パッケージ更新を確認します。
        /// </remarks>
        public const string IsCheckPackageUpdatedKey = "IsCheckPackageUpdated";
        #endregion



        /*********************************
        *プロパティ
        *********************************/
        #region AppName
        /// <summary>
        /// アプリケーション名を示します。
        /// </summary>
        public string AppName
        {
            get { return appName; }
            set { SetProperty(ref appName, value); }
        }
        private string appName;
        #endregion

        #region AppIconImage
        /// <summary>
        /// アプリケーションのアイコンイメージを示します。
        /// </summary>
        public BitmapSource AppIconImage
        {
            get { return appIconImage; }
            set { SetProperty(ref appIconImage, value); }
        }
        private BitmapSource appIconImage;
        #endregion

        #region VersionText
        /// <summary>
        /// アプリケーションのバージョンを示します。
        /// </summary>
        public string VersionText
        {
            get { return versionText; }
            set { SetProperty(ref versionText, value); }
        }
        private string versionText;
        #endregion

        #region IsChangableUserLevel
        /// <summary>
        /// ユーザレベルが変更可能かを示す値を示します。
        /// </summary>
        public bool IsChangableUserLevel
        {
            get { return isChangableUserLevel; }
            set { SetProperty(ref isChangableUserLevel, value); }
        }
        private bool isChangableUserLevel;
        #endregion

        #region SelectedUserLevel
        /// <summary>
        /// 選択されたユーザレベルの文字列を示します。
        /// </summary>
        public string SelectedUserLevel
        {
            get { return selectedUserLevel; }
            set { SetProperty(ref selectedUserLevel, value); }
        }
        private string selectedUserLevel;
        #endregion

        #region UserLevelList
        /// <summary>
        /// ユーザレベル選択肢のユーザレベルを示すリストを取得します。
        /// </summary>
        public IList<string> UserLevelList
        {
            // Builds a new list of the localized keys on every read; SelectedUserLevel must match
            // one of these strings for Close to map it back to a UserLevel.
            get { return userLevelDictionary.Keys.ToList(); }
        }
        /// <summary>
        /// Keyed by resource strings loaded in the constructor; Close looks SelectedUserLevel up
        /// here, so it must hold one of these keys.
        /// </summary>
        private Dictionary<string, UserLevel> userLevelDictionary;
        #endregion

        #region LicenseInformationVisibility
        /// <summary>
        /// アプケーションのライセンス情報のパネル表示状態を示します。
        /// </summary>
        /// <remarks>ライセンスが存在しない場合、<see cref="Visibility.Collapsed"/>を設定してください。</remarks>
        public Visibility LicenseInformationVisibility
        {
            get { return licenseInformationVisibility; }
            set { SetProperty(ref licenseInformationVisibility, value); }
        }
        private Visibility licenseInformationVisibility = Visibility.Collapsed;
        #endregion

        #region AllowTrial
        /// <summary>
        /// アプリケーションの試用が可能かを決定する値を示します。
        /// </summary>
        /// <remarks>true の場合、ライセンス管理に［トライアル版ライセンス］を示します。</remarks>
        public bool AllowTrial
        {
            get { return allowTrial; }
            set { SetProperty(ref allowTrial, value); }
        }
        /// <summary>
        /// Defaults to true, but OnDialogOpened replaces it with the caller's value. Whatever it
        /// holds when the license command runs goes into LicenseConfig.
        /// </summary>
        private bool allowTrial = true;
        #endregion

        #region AppLicenseCode
        /// <summary>
        /// アプリケーションのライセンスコードを示します。
        /// </summary>
        public string AppLicenseCode
        {
            get { return appLicenseCode; }
            set { SetProperty(ref appLicenseCode, value); }
        }
        private string appLicenseCode;
        #endregion

        #region AppLicenseTo
        /// <summary>
        /// アプリケーションのライセンスの有効期限を示します。
        /// </summary>
        public DateTime? AppLicenseTo
        {
            get { return appLicenseTo; }
            set { SetProperty(ref appLicenseTo, value); }
        }
        /// <summary>
        /// Cleared to null when validation after the license wizard fails.
        /// </summary>
        private DateTime? appLicenseTo;
        #endregion

        #region IsCheckPackageUpdated
        /// <summary>
        /// パッケージ更新の確認をする場合は true それ以外 false を示す値を示します。
        /// </summary>
        public bool IsCheckPackageUpdated
        {
            get { return isCheckPackageUpdated; }
            set { SetProperty(ref isCheckPackageUpdated, value); }
        }
        private bool isCheckPackageUpdated;
        #endregion

        #region IsExportableLogZipFile
        /// <summary>
        /// ログファイルのデータをzipで保存できる場合は true それ以外 false を示す値を示します。
        /// </summary>
        public bool IsExportableLogZipFile
        {
            get { return isExportableLogZipFile; }
            set { SetProperty(ref isExportableLogZipFile, value); }
        }
        private bool isExportableLogZipFile;
        #endregion

        #region LogDirectoryPath
        /// <summary>
        /// 内部に保存しているログデータのフォルダパスを示します。
        /// </summary>
        public string LogDirectoryPath
        {
            get { return logDirectoryPath; }
            set { SetProperty(ref logDirectoryPath, value); }
        }
        private string logDirectoryPath;
        #endregion

        #region LogZipFileName
        /// <summary>
        /// zip化したログファイルの対象ファイル名を示します。
        /// </summary>
        public string LogZipFileName
        {
            get { return logZipFileName; }
            set { SetProperty(ref logZipFileName, value); }
        }
        private string logZipFileName;
        #endregion

        #region SelectedLogZipFiles
        /// <summary>
        /// zip化したログファイルパスを示します。
        /// </summary>
        public IReadOnlyList<string> SelectedLogZipFiles
        {
            get { return selectedLogZipFiles; }
            set
            {
                // Assigning a changed, non-empty list starts the export, and only its first entry
                // is used as the zip path; null or an empty list does nothing.
                if (SetProperty(ref selectedLogZipFiles, value))
                {
                    if (value != null && value.Any())
                    {
                        try
                        {
                            string packageFilePath = value[0];
                            //アップデートファイル保存先に存在する場合、削除する。
                            if (File.Exists(packageFilePath))
                            {
                                // ZipFile.CreateFromDirectory throws an IOException when the
                                // destination file already exists, so an earlier file at the
                                // chosen path has to be deleted first.
                                File.Delete(packageFilePath);
                            }

                            // A null LogDirectoryPath makes the zip call throw. That and any other
                            // failure, including a failed delete, end up in the catch below.
                            LogManager.Logger.Information("ログデータを圧縮フォルダに変換します。変換したデータは" + LogDirectoryPath + "から" + packageFilePath, null);

                            //ログデータをzip化する
                            ZipFile.CreateFromDirectory(LogDirectoryPath, packageFilePath);

                            //ファイルが保存されたフォルダを開く。
                            Process.Start(new ProcessStartInfo()
                            {
                                Arguments = Path.GetDirectoryName(packageFilePath),
                                FileName = "EXPLORER.EXE"
                            });
                        }
                        catch (Exception ex)
                        {
                            // Every failure is logged with its exception, and the user sees only
                            // the generic ParameterErrorMessage resource text.
                            LogManager.Logger.Error("ログデータ変換に失敗しました。",ex);

                            ResourceDictionaryReader dictionaryReader = new ResourceDictionaryReader();
                            DialogServices.ShowMessageDialog(dictionaryReader.GetValue<string>("ParameterErrorMessage"));
                        }
                    }
                }
            }
        }
        private IReadOnlyList<string> selectedLogZipFiles;
        #endregion

        #region JumpCountactUsPageCommand
        /// <summary>
        /// 問い合わせ先のページを開くコマンドを取得します。
        /// </summary>
        public DelegateCommand JumpCountactUsPageCommand { get; }
        #endregion

        #region LicenseManagementCommand
        /// <summary>
        /// ライセンス管理ウィザードを起動するコマンドを取得します。
        /// </summary>
        public DelegateCommand LicenseManagementCommand { get; }
        #endregion

        #region JumpForumPageCommand
        /// <summary>
        /// コミュニティのページを開くコマンドを取得します。
        /// </summary>
        public DelegateCommand JumpForumPageCommand { get; }
        #endregion

        #region OKCommand
        /// <summary>
        /// OKボタンの処理を表すコマンドを取得します。
        /// </summary>
        public DelegateCommand OKCommand { get; }
        #endregion



        /*********************************
        *メンバ変数
        *********************************/
        private string contactUsLink;
        /// <summary>
        /// Both links are copied from AppVersionParameter in OnDialogOpened. The commands read
        /// these fields when executed, not when created, so they use the values set after
        /// construction.
        /// </summary>
        private string forumLink;



        /*********************************
        *コンストラクタ
        *********************************/
        #region コンストラクタ
        /// <summary>
        /// <see cref="AppVersionViewModel"/>のインスタンスを初期化します。
        /// </summary>
        public AppVersionViewModel()
        {
            //リソースから文字列を取得
            var resReader = new ResourceDictionaryReader();
            // Title, resize mode and all commands are set once here; data for each dialog arrives
            // later in OnDialogOpened.
            Title = resReader.GetValue<string>("VersionWindow_Title");

            //サイズ変更設定
            ResizeMode = ResizeMode.NoResize;

            //OKボタンの処理
            OKCommand = new DelegateCommand(() => Close(new DialogResult(ButtonResult.OK)));

            //[問い合わせ]ボタンの処理
            JumpCountactUsPageCommand = new DelegateCommand(() => OpenSite(contactUsLink));

            //[フォーラム]ボタンの処理
            JumpForumPageCommand = new DelegateCommand(() => OpenSite(forumLink));

            //ライセンス管理処理
            LicenseManagementCommand = new DelegateCommand(() =>
            {
                // Any exception from the wizard or the license checks is logged and not rethrown.
                try
                {
                    //設定を生成
                    var config = new LicenseConfig()
                    {
                        AllowTrial = this.AllowTrial,
                        IsValid = true,
                        Action = LicenseAction.Activation,
                        Online = (Onlines)FileOnlines.Online
                    };

                    //ライセンス管理ウィザードのウィンドウを起動
                    var prameters = new DialogParameters();
                    // The wizard receives its configuration under the key LicenseConfig, with
                    // AllowTrial taken from this view model at the moment the command runs.
                    prameters.Add("LicenseConfig", config);
                    // The validation below runs after ShowDialog returns, so the displayed code
                    // and expiry reflect whatever state the wizard left in LicenseManager.
                    DialogServices.ShowDialog("LicenseWizardViewModel",prameters);

                    //アプリケーションのライセンス情報を調べて問題なければ、表示用のライセンス情報を更新する
                    if (LicenseManager.Validate() == FileStatuses.NoneError)
                    {
                        //登録情報を更新
                        AppLicenseCode = LicenseManager.Code.ToString().ToUpper(CultureInfo.CurrentCulture);
                        // The code is upper-cased with the current culture, the same way
                        // OnDialogOpened does it.
                        AppLicenseTo = LicenseManager.To;
                    }
                    else
                    {
                        //登録情報を破棄
                        AppLicenseCode = null;
                        AppLicenseTo = null;

                        //シャットダウンが必要ならシャットダウン
                        if (LicenseManager.RequireShutdown)
                        {
                            // On any status other than NoneError the displayed code and expiry are
                            // cleared. The application is shut down only when LicenseManager
                            // reports that it requires it.
                            Application.Current.Shutdown();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error("ライセンス管理ウィザード起動失敗 : ", ex);
                }
            });


            //ユーザレベル選択肢
            userLevelDictionary = new Dictionary<string, UserLevel>();
            // Dictionary.Add throws ArgumentException if two of these resource strings are equal,
            // so the three labels must differ.
            userLevelDictionary.Add(resReader.GetValue<string>("VersionWindow_UserLevelList_Normal"), UserLevel.Normal);
            userLevelDictionary.Add(resReader.GetValue<string>("VersionWindow_UserLevelList_Expert"), UserLevel.Expert);
            userLevelDictionary.Add(resReader.GetValue<string>("VersionWindow_UserLevelList_Develop"), UserLevel.Develop);

            // Starts on Normal; OnDialogOpened replaces it with the level passed by the caller.
            SelectedUserLevel = userLevelDictionary.FirstOrDefault(x => x.Value == UserLevel.Normal).Key;
        }
        #endregion



        /*********************************
        *ビューモデル
        *********************************/
        #region OnDialogOpened
        /// <summary>
        /// ダイアログが開された時に実行されます。
        /// </summary>
        /// <param name="parameters">ビューモデルに設定する引数。</param>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // CanClose stays false while the dialog is open; Close sets it to true just before
            // calling the base Close.
            CanClose = false;

            // Callers must supply an AppVersionParameter under DialogParameterKeys.Parameter,
            // because its members are read directly below.
            AppVersionParameter args = parameters.GetValue<AppVersionParameter>(DialogParameterKeys.Parameter);

            AppName = args.AppName;
            AppIconImage = args.AppIconImage;
            VersionText = args.VersionText;

            //ライセンス情報
            LicenseInformationVisibility = args.LicenseInformationVisibility;

            //AllowTrial
            AllowTrial = args.AllowTrial;

            //ライセンスコード
            AppLicenseCode = LicenseManager.Code.ToString().ToUpper(CultureInfo.CurrentCulture);
            // Code and expiry are read from LicenseManager on every open, whatever
            // LicenseInformationVisibility is.
            AppLicenseTo = LicenseManager.To;

            //UserLevel
            var userLevel = parameters.GetValue<UserLevel>(UserLevelKey);
            // Only a caller at Develop level may change the level. If no key maps to the given
            // level, FirstOrDefault yields a default pair and SelectedUserLevel becomes null.
            IsChangableUserLevel = userLevel == UserLevel.Develop;
            SelectedUserLevel = userLevelDictionary.FirstOrDefault(keyValue => keyValue.Value == userLevel).Key;

            contactUsLink = args.ContactUsLink;
            forumLink = args.ForumLink;

            //Packageチェック
            IsCheckPackageUpdated = parameters.GetValue<bool>(IsCheckPackageUpdatedKey);

            // Reset on every open, so a folder that existed on an earlier open does not leave
            // export enabled.
            IsExportableLogZipFile = false;
            LogDirectoryPath = args.LogDirectoryPath;
            if (LogDirectoryPath != null && Directory.Exists(LogDirectoryPath))
            {//ログデータのフォルダが見つかる場合
                IsExportableLogZipFile = true;
                // The timestamp is local time to the second; for example, 14:05:09 gives a name
                // ending in _140509.zip after the six-digit date.
                LogZipFileName = "VisionToolLogs_"+ DateTime.Now.ToString("yyMMdd_HHmmss")+".zip";
            }
        }
        #endregion

        #region Close
        /// <summary>
        /// ウィンドウを閉じます。
        /// </summary>
        /// <param name="result">ダイアログ操作の結果。</param>
        protected override void Close(IDialogResult result)
        {
            if (result == null)
                throw new ArgumentNullException(nameof(result));

            // Set before the base call so that the base Close sees it as true.
            CanClose = true;

            //結果を返却
            result.Parameters.Add(UserLevelKey, userLevelDictionary[SelectedUserLevel]);
            // The UserLevel lookup above throws KeyNotFoundException, or ArgumentNullException
            // when SelectedUserLevel is null, so the selection must be one of the dictionary keys.
            // Both values are added on every call of Close, whatever the button result.
            result.Parameters.Add(IsCheckPackageUpdatedKey, IsCheckPackageUpdated);

            base.Close(result);
        }
        #endregion

        #region OpenSite
        /// <summary>
        /// 指定したURLにアクセスします。
        /// </summary>
        /// <param name="url">URL。</param>
        private static void OpenSite(string url)
        {
            // A null or empty link does nothing, so the commands for unset links have no effect.
            if(string.IsNullOrEmpty(url))return;
                
            try
            {
                // UseShellExecute lets the shell open the URL with its default handler instead of
                // treating it as the path of an executable.
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                };

                Process p = new Process
                {
                    StartInfo = psi
                };
                p.Start();
            }
            catch (Exception ex)
            {
                // A failure to start the handler is logged with the URL and is not shown to the
                // user.
                LogManager.Logger.Error("ページ表示に失敗しました : " + url, ex);
            }
        }
        #endregion
    }
}
