/*
 * Applies one chosen value to many dataset images at once: a comment, a train flag, a class name,
 * a detect status, or segmentation label files read from a folder. Each handler first collects the
 * user's choice through a dialog callback. It then passes a worker to the progress dialog, and
 * that worker writes the change. The comment handler updates everything with one
 * Dataset.UpdateImagesComment call. The other workers open one fast annotation accessor, save each
 * image through it and notify EditStateNotifier of the file names. After the progress dialog
 * returns, every handler that wrote something refreshes the image list, and all but the comment
 * handler also refresh the file status list.
 */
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
using Belsarel.VI.App.ModelingTool.Services;
using Belsarel.VI.App.ModelingTool.Views;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Logging;
using System.Threading.Tasks;
using System.Globalization;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    public partial class EditProjectViewModel : BindableBase, IConfirmNavigationRequest, INavigationAware, IDisposable, IDropTarget
    {   
        /// <summary>
        /// Asks for one comment and writes it to every image in images. Nothing happens unless the
        /// dialog closes with OK. The comment filters and image list are refreshed only once the
        /// progress dialog has returned.
        /// </summary>
        private void OnApplyComment(IList<DatasetImageAdapter> images) 
        {
            ShowTrainingImageCommentDialog(CommentMode.Update, result =>
            {
                if (result.Result != ButtonResult.OK) return;

                // The entered text is written to the images unchanged and is also shown in
                // brackets as the progress detail.
                var commnet = result.Parameters.GetValue<string>("ImageCommentParameter");
                LogManager.Logger.Debug("画像コメント適用保存開始。");

                // コメント適用処理
                var parameter = new ProgressMessageParameter
                {   
                    Message = DialogMessageService.GetValue<string>("ApplyCommentMessage"),
                    MessageDetail = $"[{commnet}]",
                    IsIndeterminate = true,
                    Cancellable = false,
                    Worker = (token, update) =>
                    {
                        // イメージリスト再作成を行わないために監視を停止
                        _imageListWatcher.Stop();

                        // The finally restarts the watcher even when the update throws. Without
                        // it, the image list would stop following later changes.
                        try
                        {
                            // One dataset call gives every selected image the same text. The
                            // progress dialog therefore stays indeterminate and never receives a
                            // per-image position.
                            this.Dataset.UpdateImagesComment(images.Select(data => data.DatabaseImage).ToList(), commnet);
                        }
                        finally
                        {
                            _imageListWatcher.Start(); 
                        }
                        return Task.CompletedTask;
                    }
                };
                var dialogParameter = new DialogParameters{ { "ProgressMessageParameter", parameter }};
                // The progress result is ignored here, so a failed comment update shows no error
                // dialog.
                _dialogService.ShowDialog(nameof(ProgressMessageViewModel), dialogParameter, (_) => {});

                LogManager.Logger.Debug("画像コメント適用保存終了。");

                // データベース更新
                DoSetFilteredImageCommentFilters();
                // Refreshed after the dialog so the comment list and images reflect the new
                // comment.
                UpdateImageList();
            });
        }
        
        /// <summary>
        /// Sets or clears the train flag on images. Without useRandom, every image gets the chosen
        /// value. With useRandom and a chosen value of true, only a random share of each group is
        /// flagged and every other image is cleared. If fewer images than selected end up flagged,
        /// the user is then told how many were.
        /// </summary>
        private void OnApplyChecks(IList<DatasetImageAdapter> images, bool useRandom)
        {
            // フラグ用のディクショナリを作成し、デフォルトキーを取得
            var statusDictionary = GetCheckStatusDictionary();
            // The preselected entry is the one whose value is false, so the dialog opens on not
            // training.
            var defValue = false;
            // With no entry whose value is false, FirstOrDefault yields a default pair and the
            // preselected key is null.
            var defKey = statusDictionary.Where(data => data.Value == defValue).FirstOrDefault().Key;

            // useRandom is passed to the dialog as well, and the random branch below reads the
            // percent it returns under RandomSettingValueKey.
            ShowAnnotationStatusDialog(AnnotationStatusMode.TrainFrag, defKey, result =>
            {
                if (result.Result != ButtonResult.OK) return;

                // Runs only after OK, so a cancelled dialog saves and changes nothing.
                SaveImageList();

                string key = result.Parameters.GetValue<string>("SelectedAnnotationStatusTextKey");
                // The key comes from the same dictionary offered to the dialog. A key not in it
                // throws KeyNotFoundException.
                var value = statusDictionary[key];

                // 学習可能な画像が存在しないかチェック
                if (!images.ToList().Any(data => data.Trainable) && this.SelectedTaskData.TaskType == TaskType.Segmentation)
                {
                    // 検査状態を設定する対象の画像を取得
                    var targetImages = images.ToList().Where(data => (data.AnnotationData as SegmentationAnnotationData)?.HasAnnotationImageRegion == true).ToList();
                    // The question is asked only for segmentation when no image is trainable and
                    // at least one image has an annotated region. Those region images are the ones
                    // that can be set to Normal.
                    if (targetImages.Any())
                    {
                        var dialogParam = new DialogParameters();
                        var messageParam = new MessageParameter
                        {
                            MessageStyle = MessageStyle.OkCancel,
                            DefaultFocus = MessageDefaultFocus.Cancel
                        };

                        // Two message texts are joined with a blank line between them.
                        messageParam.Message = $"{DialogMessageService.GetValue<string>("TrainableNoDataMessage")}{Environment.NewLine}{Environment.NewLine}{DialogMessageService.GetValue<string>("SetNotDetectStatusForTrainMessage") }";
                        dialogParam.Add("MessageParameter", messageParam);

                        _dialogService.ShowDialog(nameof(MessageViewModel), dialogParam, (messageResult) => 
                        {
                            // The return leaves only this callback. The flag application below
                            // runs whether the user answers OK or Cancel, and OK also sets the
                            // region images to Normal.
                            if(messageResult.Result == ButtonResult.OK)
                            {
                                // 検査状態を問題なしに設定
                                SetDetectStatus(targetImages, DetectStatus.Normal);
                                return;
                            }
                        });
                    }
                }

                // 学習フラグを適用する画像名のリストを作成
                var settinImages = images.ToList().Select(data => data.FileName).ToList();

                //学習枚数調整
                if (useRandom & value)
                {
                    // In random mode the list starts empty, so only names picked below receive
                    // value. If no image is trainable, or no group yields a pick, the list stays
                    // empty. The worker then clears the flag on every image.
                    settinImages = new List<string>();
                    int suu = result.Parameters.GetValue<int>("RandomSettingValueKey");
                    if (images.ToList().Any(data => data.Trainable))
                    {
                        // Keyed by class name or detect status name. It stays empty for any task
                        // type other than the three handled below, such as Detection, so in that
                        // case no image is picked.
                        Dictionary<string, List<DatasetImageAdapter>> targetImagesDictionary = new Dictionary<string, List<DatasetImageAdapter>>();

                        // 抽出元となる画像リストを作成する
                        if (this.SelectedTaskData.TaskType == TaskType.Classification)
                        {
                            // クラスごとの画像を取得し、ディクショナリに追加
                            foreach (string name in this.SelectedTaskData.ClassNames)
                            {
                                // An image carrying several class names lands in several lists and
                                // can be picked more than once. Images in no class, or in a status
                                // not listed below, are never picked, so random mode clears their
                                // flag.
                                var datasetList = images.ToList().Where(data => data.ContainsAnnotationClassName(name)).ToList();
                                targetImagesDictionary.Add(name, datasetList);
                            }
                        }
                        else if (this.SelectedTaskData.TaskType == TaskType.AnomalyDetection)
                        {
                            // 検査状態ごとの画像を取得し、ディクショナリに追加
                            var datasetList = images.ToList().Where(data => data.DetectStatus == DetectStatus.Normal).ToList();
                            // Normal and Detect images are sampled separately, so each status
                            // contributes its own share of picks.
                            targetImagesDictionary.Add(DetectStatus.Normal.ToString(), datasetList);
                            
                            datasetList = images.ToList().Where(data => data.DetectStatus == DetectStatus.Detect).ToList();
                            targetImagesDictionary.Add(DetectStatus.Detect.ToString(), datasetList);
                        }
                        else if (this.SelectedTaskData.TaskType == TaskType.Segmentation)
                        {
                            // 問題なしの画像を抽出
                            var datasetList = images.ToList().Where(data => data.DetectStatus == DetectStatus.Normal).ToList();
                            // For segmentation only Normal images are sampled, and every other
                            // image is cleared.
                            targetImagesDictionary.Add(DetectStatus.Normal.ToString(), datasetList);
                        }

                        // 各リストから指定割合の画像をランダム抽出する
                        foreach (var values in targetImagesDictionary.Values)
                        {
                            // 学習データセットにする枚数計算
                            int picksuu = (int)((double)suu / 100 * values.Count);
                            // The share is truncated and then raised to at least one. For example,
                            // 30 percent of 7 images gives 2.1, so 2 images are picked. 10 percent
                            // of 5 gives 0.5, which truncates to 0 and is raised to 1. An empty
                            // group still asks GetRandom for one image.
                            if (picksuu < 1) picksuu = 1;

                            // 学習データセットにする枚数分、ランダム抽出し、リストを作成

                            var _settinImages = GetRandom(values, picksuu);
                            // A null or empty result from GetRandom adds nothing to the list.
                            if (_settinImages != null && _settinImages.Count > 0)
                            {
                                settinImages.AddRange(_settinImages);
                            }
                        }
                    }
                }
                // 適用数の初期化
                int appliedCount = 0;

                LogManager.Logger.Debug("一括学習フラグ適用保存開始。");

                // 学習フラグ適用処理
                var parameter = new ProgressMessageParameter
                {
                    Message = string.Format(CultureInfo.CurrentCulture, DialogMessageService.GetValue<string>("ApplyAllMessage"), ""),
                    MessageDetail = images.FirstOrDefault()?.FileName,
                    IsIndeterminate = false,
                    MaxValue = images.Count,
                    Cancellable = false,
                    Worker = (token, update) =>
                    {
                        // Progress positions are 1-based, so the last image reports images.Count,
                        // which equals MaxValue.
                        var count = 1;
                        // One accessor is opened for the whole loop and disposed after the last
                        // image, before the update notice is sent.
                        using (var dbAccessor = Project.CreateAnnotationDbFastAccessor())
                        {
                            foreach (var image in images)
                            {
                                // Reports the current file name and its 1-based position to the
                                // progress dialog. The first argument is always null here.
                                update.Invoke(null, image.FileName, count);

                                // 学習データセットに選択された場合は学習データセットに登録
                                if (settinImages.Contains(image.FileName))
                                {
                                    // Unless the random branch ran, settinImages holds every name,
                                    // so each image gets value.
                                    image.UpdateTrainFlag(value);
                                    image.SaveAnnotation(dbAccessor);

                                    // 学習フラグ件数更新
                                    if (image.IsTrain == value) appliedCount += 1;
                                }
                                else if (useRandom & value)
                                {
                                    // 学習データセットに登録されない場合は学習見送り
                                    // 枚数ランダム設定された場合のみ
                                    image.UpdateTrainFlag(false);
                                    // Reached only in random mode with value true. Images that
                                    // were not picked are explicitly cleared rather than left as
                                    // they were.
                                    image.SaveAnnotation(dbAccessor);
                                }

                                // count is local to this worker and advances once per image,
                                // giving positions 1 through images.Count.
                                Interlocked.Increment(ref count);
                            }
                        }

                        // ファイルの更新通知
                        EditStateNotifier?.NotifyUpdated(images.Select(image => image.FileName).ToList());

                        return Task.CompletedTask;
                    }
                };

                var dialogParameter = new DialogParameters { { "ProgressMessageParameter", parameter } };
                // A result other than OK is shown as a database update error. The refresh and the
                // count check below run either way.
                _dialogService.ShowDialog(nameof(ProgressMessageViewModel), dialogParameter,
                    progressResult =>
                    {
                        // Any result other than OK from the progress dialog is treated as a
                        // database write failure.
                        if (progressResult.Result != ButtonResult.OK)
                        {
                            // DB反映エラー時のダイアログ
                            var param = new DialogParameters();
                            param.Add("MessageParameter", new MessageParameter { Message = DialogMessageService.GetValue<string>("UpdateDatabaseErrorMessege") });
                            _dialogService.ShowDialog(nameof(MessageViewModel), param, (_) => { });
                        }
                    });

                LogManager.Logger.Debug("一括学習フラグ適用保存終了。");

                // データベース更新
                UpdateFileStatusList();
                UpdateImageList();

                // 学習フラグの適用ができなかった場合、ダイアログ出力
                if(appliedCount != images.Count && value)
                {
                    var dialogParam = new DialogParameters();
                    var messageParam = new MessageParameter
                    {
                        MessageStyle = MessageStyle.Ok,
                    };

                    if (appliedCount == 0) messageParam.Message = DialogMessageService.GetValue<string>("TrainableNoDataMessage");
                    else messageParam.Message = string.Format(CultureInfo.CurrentCulture, DialogMessageService.GetValue<string>("AppliedTrainFragCountMessage"), appliedCount.ToString(CultureInfo.CurrentCulture));

                    dialogParam.Add("MessageParameter", messageParam);

                    _dialogService.ShowDialog(nameof(MessageViewModel), dialogParam, (_) => { });
                }
            }, useRandom);
        }
        
        /// <summary>
        /// Sets one class name, or none, on every image in images after the user picks it from the
        /// status dialog. The worker updates and saves each image through a shared accessor. A
        /// progress result other than OK shows the database error message.
        /// </summary>
        private void ApplyClasss(IList<DatasetImageAdapter> images)
        {
            // フラグ用のディクショナリを作成し、デフォルトキーを取得
            var statusDictionary = GetAnnotationStatusDictionary();
            // The "none" entry, whose value null clears the class, is preselected.
            string defValue = null;
            var defKey = statusDictionary.Where(data => data.Value == defValue).FirstOrDefault().Key;

            ShowAnnotationStatusDialog(AnnotationStatusMode.ClassName, defKey, result =>
            {
                if (result.Result != ButtonResult.OK) return;

                SaveImageList();

                string key = result.Parameters.GetValue<string>("SelectedAnnotationStatusTextKey");
                // Applied to every image in the list. Unlike the train flag, there is no
                // trainability check or count.
                var value = statusDictionary[key];

                LogManager.Logger.Debug("一括クラス適用保存開始。");

                var parameter = new ProgressMessageParameter
                {
                    Message = string.Format(CultureInfo.CurrentCulture, DialogMessageService.GetValue<string>("ApplyAllMessage"), ""),
                    MessageDetail = images.FirstOrDefault()?.FileName,
                    IsIndeterminate = false,
                    MaxValue = images.Count,
                    Cancellable = false,
                    Worker = (token, update) =>
                    {
                        var count = 1;
                        using (var dbAccessor = Project.CreateAnnotationDbFastAccessor())
                        {
                            foreach (var image in images)
                            {
                                update.Invoke(null, image.FileName, count);
                                // Called for each image regardless of its current class.
                                image.UpdateAnnotationClassName(value);
                                image.SaveAnnotation(dbAccessor);
                                Interlocked.Increment(ref count);
                            }
                        }

                        // ファイルの更新通知
                        EditStateNotifier?.NotifyUpdated(images.Select(image => image.FileName).ToList());

                        return Task.CompletedTask;
                    }
                };

                var dialogParameter = new DialogParameters { { "ProgressMessageParameter", parameter } };
                _dialogService.ShowDialog(nameof(ProgressMessageViewModel), dialogParameter,
                    progressResult =>
                    {
                        // Same handling as in the train-flag handler: only the message is shown,
                        // and the refresh below still runs.
                        if (progressResult.Result != ButtonResult.OK)
                        {
                            // DB反映エラー時のダイアログ
                            var param = new DialogParameters();
                            param.Add("MessageParameter", new MessageParameter { Message = DialogMessageService.GetValue<string>("UpdateDatabaseErrorMessege") });
                            _dialogService.ShowDialog(nameof(MessageViewModel), param, (_) => { });
                        }
                    });

                LogManager.Logger.Debug("一括クラス適用保存終了。");

                UpdateFileStatusList();
                UpdateImageList();
            });
        }

        /// <summary>
        /// Sets one detect status on every image in images. For classification tasks it returns
        /// before the status dialog is shown. The chosen status leaves the dialog callback through
        /// the captured detectStatus, and the save runs outside that callback.
        /// </summary>
        private void OnApplyError(IList<DatasetImageAdapter> images)
        {
            // クラスの場合はエラーは付けることができないように制御
            if (this.SelectedTaskData.TaskType == TaskType.Classification) return;

            var statusDictionary = GetAnnotationDetectStatusDictionary();
            // If no entry maps to Normal, FirstOrDefault yields a default pair and defKey is null.
            var defValue = Common.DetectStatus.Normal;
            var defKey = statusDictionary.Where(data => data.Value == defValue).FirstOrDefault().Key;

            Common.DetectStatus? detectStatus = null;
            // detectStatus is read right after this call, so the code relies on the callback
            // having run by the time ShowAnnotationStatusDialog returns. Any result other than OK
            // leaves it null, and nothing is saved.
            ShowAnnotationStatusDialog(AnnotationStatusMode.ErrorStatus, defKey, result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    string key = result.Parameters.GetValue<string>("SelectedAnnotationStatusTextKey");
                    detectStatus = statusDictionary[key];
                }
            });

            // SaveImageList runs only after a status was chosen.
            if (detectStatus == null) return;
            SaveImageList();

            LogManager.Logger.Debug("一括検査状態適用保存開始。");

            var parameter = new ProgressMessageParameter
            {
                Message = string.Format(CultureInfo.CurrentCulture, DialogMessageService.GetValue<string>("ApplyAllMessage"), ""),
                MessageDetail = images.FirstOrDefault()?.FileName,
                IsIndeterminate = false,
                MaxValue = images.Count,
                Cancellable = false,
                Worker = (token, update) =>
                {
                    var count = 1;
                    using (var dbAccessor = Project.CreateAnnotationDbFastAccessor())
                    {
                        foreach (var image in images)
                        {
                            update.Invoke(null, image.FileName, count);
                            // detectStatus is non-null here because of the return above. The same
                            // status is passed for every image.
                            image.UpdateSegmentationDetectStatus(detectStatus.Value);
                            image.SaveAnnotation(dbAccessor);
                            Interlocked.Increment(ref count);
                        }
                    }

                    // ファイルの更新通知
                    EditStateNotifier?.NotifyUpdated(images.Select(image => image.FileName).ToList());

                    return Task.CompletedTask;
                }
            };
            var dialogParameter = new DialogParameters { { "ProgressMessageParameter", parameter } };
            // A result other than OK only shows the database error message, and the lists are
            // refreshed either way.
            _dialogService.ShowDialog(nameof(ProgressMessageViewModel), dialogParameter, result =>
            {
                if (result.Result != ButtonResult.OK)
                {
                    // DB反映エラー時のダイアログ
                    var param = new DialogParameters();
                    param.Add("MessageParameter", new MessageParameter { Message = DialogMessageService.GetValue<string>("UpdateDatabaseErrorMessege") });
                    _dialogService.ShowDialog(nameof(MessageViewModel), param, (_) => { });
                }
            });

            LogManager.Logger.Debug("一括検査状態適用保存終了。");

            UpdateFileStatusList();
            UpdateImageList();
        }

        /// <summary>
        /// Imports segmentation label files for images. The user picks a folder, and each image is
        /// matched to a file in it named after the image's full file name plus .labels. After a
        /// Yes/No confirmation, the matched labels are imported and saved with per-file progress.
        /// For tasks other than segmentation, only an error message is shown.
        /// </summary>
        private void ImportSegmentationTrainFrag(IList<DatasetImageAdapter> images)
        {
            var messageParameter = default(MessageParameter);

            var parameters = new DialogParameters();

            // 境界枠の登録ができるプロジェクトかどうかの確認
            if (this.SelectedTaskData.TaskType != TaskType.Segmentation)
            {
                // 画像インポートできないダイアログ出力
                messageParameter = new MessageParameter
                {
                    MessageStyle = MessageStyle.Ok,
                    DefaultFocus = MessageDefaultFocus.Ok,
                    Message = DialogMessageService.GetValue<string>("ImportSegmentationFileLabelErrorMessage")
                };
                parameters.Add("MessageParameter", messageParameter);
                _dialogService.ShowDialog(nameof(MessageViewModel), parameters, (_) => { });
                return;
            }

            this.selectFolder.InitialDirectory = this.selectFolder.InitialDirectory;
            this.selectFolder.RootDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);

            if (this.selectFolder.ShowDialog(Application.Current.MainWindow) == false) { return; };

            // ファイルが存在しているかどうかの確認
            var resultFiles = Directory.GetFiles(this.selectFolder.FolderName).Select(data => Path.GetFileName(data)).ToList();
            // resultFiles lists only the top level of the chosen folder, as bare file names, so
            // label files in subfolders are not found.
            var imageFilenames = images.Select(data => data.FileName).ToList();

            //ファイルが存在する場合反映処理を実行
            var addableFiles = new Dictionary<DatasetImageAdapter, string>();

            foreach (var fileName in imageFilenames)
            {
                // アノテーションファイル
                var anotationFilename = fileName + ".labels";

                // Compared with default string equality, so the name must match in letter case
                // too.
                if (resultFiles.Contains(anotationFilename))
                {
                    // The label belongs to the image whose full file name it carries, so "a.png"
                    // and "a.bmp" each take their own label file.
                    var targetImage = images.Where(data => data.FileName == fileName).FirstOrDefault();
                    // The full path joins the chosen folder and the label name with a backslash.
                    // The dictionary maps each matched image to its label file.
                    addableFiles.Add(targetImage, this.selectFolder.FolderName + "\\" + anotationFilename);
                }
            }

            // With no matching label file the method ends without any message.
            if (addableFiles.Count == 0) return;

            // Default focus is on Yes. Any other answer imports nothing and refreshes nothing.
            var resultMessageParameter = new MessageParameter
            {
                MessageStyle = MessageStyle.YesNo,
                DefaultFocus = MessageDefaultFocus.Yes,
                Message = DialogMessageService.GetValue<string>("OverwriteSegmentationLabelConfirmText"),
            };

            var resultDialogParameters = new DialogParameters();

            resultDialogParameters.Add("MessageParameter", resultMessageParameter);
            _dialogService.ShowDialog(nameof(MessageViewModel), resultDialogParameters, (result) =>
            {
                if (result.Result == ButtonResult.Yes)
                {
                    try
                    {
                        LogManager.Logger.Debug("ラベルインポート開始。");

                        // ラベルを適用
                        var parameter = new ProgressMessageParameter
                        {
                            Message = string.Format(CultureInfo.CurrentCulture, DialogMessageService.GetValue<string>("ImportSegmentationLabelText"), ""),
                            MessageDetail = addableFiles.First().Key.FileName,
                            IsIndeterminate = false,
                            MaxValue = addableFiles.Count,
                            Cancellable = false,
                            Worker = (token, update) =>
                            {
                                // Progress positions run from 1 to addableFiles.Count, matching
                                // MaxValue.
                                var count = 1;
                                using (var dbAccessor = Project.CreateAnnotationDbFastAccessor())
                                {
                                    // Only matched images are visited, and only they are reported
                                    // to EditStateNotifier afterwards.
                                    foreach (var addableFile in addableFiles)
                                    {
                                        update.Invoke(null, addableFile.Key.FileName, count);
                                        // A failing label file is logged and skipped so the rest
                                        // are still imported. The outer catch handles failures
                                        // outside this loop.
                                        try
                                        {
                                            // The import comes before the save, so a failure in
                                            // either step is logged the same way for this file.
                                            addableFile.Key.ImportSegmentationLabel(addableFile.Value);
                                            addableFile.Key.SaveAnnotation(dbAccessor);
                                        }
                                        catch (Exception e)
                                        {
                                            LogManager.Logger.Error("ラベルインポート異常。失敗ファイル:" + addableFile.Value, e);
                                        }

                                        Interlocked.Increment(ref count);
                                    }
                                }

                                // ファイルの更新通知
                                EditStateNotifier?.NotifyUpdated(addableFiles.Keys.Select(image => image.FileName).ToList());

                                return Task.CompletedTask;
                            }
                        };

                        var dialogParameter = new DialogParameters { { "ProgressMessageParameter", parameter } };
                        // The progress result is ignored. Per-file failures show up only in the
                        // log.
                        _dialogService.ShowDialog(nameof(ProgressMessageViewModel), dialogParameter, progressResult => { });

                        LogManager.Logger.Debug("ラベルインポート終了。");

                        // 今日使用した画像データセットのフォルダ及びデータベースの更新
                        UpdateFileStatusList();
                        // Runs after the modal progress dialog returns. Per-file failures do not
                        // stop this refresh.
                        UpdateImageList();
                    }
                    catch (Exception e)
                    {
                        LogManager.Logger.Error("ラベルインポート異常。", e);

                        // ラベルの適用に失敗したダイアログを出力し、処理を終了
                        messageParameter = new MessageParameter
                        {
                            Message = DialogMessageService.GetValue<string>("ImportSegmentationLabelErrorMessage")
                        };

                        // These reuse the variables declared at the top of the method, which were
                        // still unused on this path.
                        parameters = new DialogParameters();
                        parameters.Add("MessageParameter", messageParameter);
                        _dialogService.ShowDialog(nameof(MessageViewModel), parameters, (_) => { });
                    }

                }
            });
        }
    }
}
