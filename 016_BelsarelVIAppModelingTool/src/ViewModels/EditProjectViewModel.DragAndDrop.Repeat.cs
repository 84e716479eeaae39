// The project editor's second Drop/DragOver pair, moved out of ApplyToImages unchanged: a repeat of PropertiesAndConstructor's
// (which the view binds), written against image services no part holds. Kept out of the build
// (see the csproj).
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System.Drawing;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.Common.Components.Prism.Events;
using Belsarel.VI.App.ModelingTool.ViewModelServices;
using Belsarel.VI.App.ModelingTool.Services;
using Belsarel.VI.App.ModelingTool.Views;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Logging;
using System.Threading.Tasks;
using System.Globalization;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    public partial class EditProjectViewModel
    {
        #region DragAndDrop

        /// <summary>
        /// Handles files dropped on the editor in four steps. It checks the first path, then calls
        /// ConfigureImageToProjectFolder with a new folder name. On OK it registers every dropped
        /// file, and every variant of it, on a worker thread. It then refreshes the lists and
        /// reports the files that failed.
        /// </summary>
        public async void Drop(IDropInfo dropInfo)
        {
            // ファイルの取得
            var dragFileList = ((DataObject)dropInfo.Data).GetFileDropList();

            var fileNames = dragFileList.Cast<string>().ToList();

            // Only the first dropped path is checked; a false result ends the drop with nothing
            // registered.
            var metadataFileCheck = metaDataFileCheck(fileNames.First().ToString());

            //メタデータフォルダのチェック  (メタフォルダがドロップされた場合はチェックをしない)
            if (metadataFileCheck == false) return;

            // The names were already copied into fileNames, so clearing the drop list does not
            // change what is registered.
            dragFileList.Clear();

            // フォルダ名の作成
            var currentDate = DateTime.Now.ToString("yyyyMMddHHmmss");
            // The folder name is the local time to the second as 14 digits, so two drops in the
            // same second get the same name.
            var addFolderName = currentDate;

            //　登録に失敗した場合は失敗したことを知らせる
            var msg = "";

            //ディレクトリが確認されている場合のみ、登録画像を保存
            var dialogResult = await ConfigureImageToProjectFolder(addFolderName);

            if (dialogResult == ButtonResult.OK)
            {
                // Wait blocks the calling thread until all registration finishes; exceptions from
                // the registration are caught inside, so Wait does not rethrow them.
                Task.Run(async () =>
                {
                    try
                    {
                        // プロジェクトビューモデルでは、配置作業は行われないように制御
                        if (this.SelectedTaskData.TaskType != TaskType.CLASSIFICATION)
                            await this.Dataset.DeleteConfigureImagePath();

                        List<System.Drawing.Image> thumbnailImages;
                        System.Drawing.Image originalImage;

                        // 反転作成パラメータが空の場合初期化する
                        if (InvertCreateLabelParameterList == null)
                            InvertCreateLabelParameterList = new List<int>();

                        // 生成枚数
                        var generateCount = 1;

                        //各ファイルの画像処理
                        for (var fileCount = 0; fileCount < fileNames.Count; fileCount++)
                        {
                            // generateCount starts at 1 and is lowered once, and only while the
                            // parameter list is empty.
                            if (InvertCreateLabelParameterList.Count == 0 && generateCount != 0)
                                generateCount -= 1;

                            // Each file gives the list's count plus generateCount images. With two
                            // parameters, pass 0 loads the file itself, and passes 1 and 2 make
                            // inverted images with the first and second parameter.
                            for (var invertConut = 0; invertConut < InvertCreateLabelParameterList.Count + generateCount; invertConut++)
                            {
                                if (invertConut != 0)
                                {
                                    // 注文数との比較して処理を振り分ける
                                    var invertParamer = InvertCreateLabelParameterList[invertConut - 1];

                                    // An inverted image is read from the project's image folder
                                    // joined with the dropped name, while pass 0 reads the dropped
                                    // path itself.
                                    originalImage = BitmapService.CreateInvertedImage(System.Drawing.Image.FromFile(this.Project.DataSetImageFolderPath + "\\" + fileNames[fileCount]), invertParamer);
                                }
                                else
                                {
                                    originalImage = System.Drawing.Image.FromFile(fileNames[fileCount]);
                                }

                                //サムネーサイズの画像を作成
                                thumbnailImages = BitmapService.ResizeImages(originalImage, new System.Drawing.Size(1000, 1000));

                                // An empty set of resized images marks this image as failed: its
                                // full path goes into msg and registration moves to the next pass.
                                if (thumbnailImages.Count == 0)
                                {
                                    msg += FileNameInformationService.GetFileFullPath(fileNames[fileCount]) + "\r\n";
                                    continue;
                                }

                                int overlapNumber;
                                // The overlap number comes from the dataset when it is in the
                                // library and from the project otherwise; both are looked up by
                                // the file's full path.
                                if (this.Dataset.ExistsInLibrary)
                                {
                                    overlapNumber = Dataset.GetImagesCount(FileNameInformationService.GetFileFullPath(fileNames[fileCount]));
                                }
                                else
                                {
                                    overlapNumber = Project.GetOverlapFileNumber(FileNameInformationService.GetFileFullPath(fileNames[fileCount]));
                                }

                                // データベース情報に格納してくる
                                var registeredInformation = Project.GetImageRegisterInformation(thumbnailImages, overlapNumber);

                                // The meta file is checked and copied for each image registered,
                                // so once per pass.
                                CheckAndCopyMetaFile(fileNames[fileCount]);

                                // 画像の保存
                                await registeredInformation.RegisterFile(originalImage, this.Dataset);
                            }
                        }


                    }
                    catch (Exception e)
                    {
                        // Any exception ends the whole registration. The remaining files are not
                        // processed, the error is logged, and a message read under
                        // "AddFailedAsMissedText" is shown.
                        LogManager.Logger.Error("画像登録異常。", e);

                        // ダイアログ出力
                        var param = new DialogParameters();
                        var param_m = new MessageParameter();
                        param_m.Message = DialogMessageService.GetValue<string>("AddFailedAsMissedText");
                        param.Add("MessageParameter", param_m);
                        _dialogService.ShowDialog(nameof(MessageViewModel), param, (_) => { });
                    }
                }).Wait();

                // 今日使用した画像データセットのフォルダ及びデータベースの更新
                UpdateFileStatusList();
                // The lists are refreshed after the worker ends, whether or not it failed.
                UpdateImageList();

                //　プロジェクト登録に失敗した場合
                if (msg.Length > 0)
                {
                    // 状況による変わるので変更
                    if (this.SelectedTaskData.TaskType == TaskType.CLASSIFICATION)
                    {
                        // ダイアログ出力
                        var param = new DialogParameters();
                        var param_m = new MessageParameter();
                        // For classification, the failed paths are wrapped between the texts read
                        // under "AddFailedText_01" and "AddFailedText_02"; other task types show
                        // the paths alone.
                        param_m.Message = DialogMessageService.GetValue<string>("AddFailedText_01") + "\r\n" + msg + "\r\n" + DialogMessageService.GetValue<string>("AddFailedText_02");
                        param.Add("MessageParameter", param_m);
                        _dialogService.ShowDialog(nameof(MessageViewModel), param, (_) => { });
                    }
                    else
                    {
                        // ダイアログ出力
                        var param = new DialogParameters();
                        var param_m = new MessageParameter();
                        param_m.Message = msg;
                        param.Add("MessageParameter", param_m);
                        _dialogService.ShowDialog(nameof(MessageViewModel), param, (_) => { });
                    }
                }
            }
        }

        public void DragOver(IDropInfo dropInfo)
        {
            // ドラッグしている状態のデータを取得
            var dragDataObject = dropInfo.Data as DataObject;
            // Anything other than a DataObject cannot be dropped.
            if (dragDataObject == null)
            {
                // ドロップさせない
                dropInfo.Effects = DragDropEffects.None;

                return;
            }
            if (dragDataObject.ContainsFileDropList() == false)
            {
                // インポートされたファイル以外はドロップさせない
                dropInfo.Effects = DragDropEffects.None;

                return;
            }

            // ドロップされたファイル名を取得
            var filenames = (string[])dragDataObject.GetData(DataFormats.FileDrop);

            // A drop made only of folders is refused, while a mix with at least one file is
            // allowed. An empty name array also counts as all folders, since All is true for no
            // elements.
            if (filenames.All(filename => File.GetAttributes(filename).HasFlag(FileAttributes.Directory)))
            {
                // ファイル一覧ではなくディレクトリが飛んできた場合はドロップさせない
                dropInfo.Effects = DragDropEffects.None;

                return;
            }

            // ドロップを許可する
            dropInfo.Effects = DragDropEffects.Move;
        }

        #endregion
    }
}
