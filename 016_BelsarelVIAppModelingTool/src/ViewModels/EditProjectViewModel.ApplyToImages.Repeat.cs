// The project editor's first version of applying annotations to many images: repeats of
// ApplyToImages's ApplyClasss, OnApplyError and ImportSegmentationTrainFrag (which the commands reach),
// written against an inference API no part holds. Kept out of the build (see the csproj).
using GongSolutions.Wpf.DragDrop;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Imaging.CompositeImage;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Lang = Belsarel.VI.App.ModelingTool.Properties.Resources;
using Msg = Belsarel.VI.Core.Logging.LogManager;
using Win = System.Windows.Forms;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
	public partial class EditProjectViewModel
	{
		/// <summary>
		/// 指定した画像群にクラス分類アノテーションのクラスを適用する。
		/// </summary>
		/// <param name="images"></param>
		private void ClassificationClassApply(IList<DatasetImageAdapter> images)
		{
			// A null or empty selection returns before any dialog opens.
			if (images == null || !images.Any())
				return;

			var status = "";
			var classify = SelectedImage.AnnotationData as ClassificationAnnotationData;
			// The preselected value is the class name of the first entry in the selected image's
			// Classes, or null when there is none.
			var defValue = classify.Classes?.FirstOrDefault()?.Value?.ClassName;
			var statusDict = new Dictionary<string, string>();
			foreach(var item in SelectedTaskData.ClassList)
				statusDict.Add(item.ClassName, item.ClassName);
			// Keys are the texts shown in the dialog and values are the class names; the none text
			// maps to null, so an image without a class preselects it. A class name repeated in
			// ClassList, or one equal to the none text, makes Add throw ArgumentException.
			statusDict.Add(Lang.ClassClassificationNone, null);
			// With no matching value, FirstOrDefault gives a default pair, so the preselected
			// status is null.
			status = statusDict.FirstOrDefault(x => x.Value == defValue).Key;

			var parameters = new DialogParameters();
			parameters.Add(ParameterKeys.ApplyAnnotationType, ApplyAnnotationViewModel.ApplyAnnotationType.ClassificationClass);
			parameters.Add(ParameterKeys.StatusItems, statusDict.Keys);
			parameters.Add(ParameterKeys.SelectedStatus, status);

			_dialogService.ShowDialog(DialogIds.ApplyAnnotationViewModel, parameters, result =>
			{
			});
		}

		/// <summary>
		/// 指定した画像群の検知状態と中心点座標を適用する。
		/// </summary>
		/// <param name="images"></param>
		private void ApplyDetectStatus(IList<DatasetImageAdapter> images, DetectStatus? detectStatus = null)
		{
			if (images == null || !images.Any())
				return;

			// Bitmaps are downloaded before either the dialog or the apply step runs.
			DownlaodDatasetImageAdapterBitmaps();

			// The dialog asks for a status only when the caller passed none.
			if (!detectStatus.HasValue)
			{
				var defValue = "";
				var classify = SelectedImage.AnnotationData as SegmentationAnnotationData;
				defValue = classify.DetectStatus;
				Dictionary<string, DetectStatus> statusDict = new Dictionary<string, DetectStatus>();
				statusDict.Add(Lang.ClassDetectionOverlook, DetectStatus.NotDetect);
				statusDict.Add(Lang.ClassDetectionCorrect, DetectStatus.Normal);
				statusDict.Add(Lang.ClassDetectionMisdetection, DetectStatus.NG);
				// The image's DetectStatus is held as the enum name, so comparing it against
				// x.Value.ToString() preselects the matching text; for example, "NG" preselects
				// the misdetection text.
				var status = statusDict.FirstOrDefault(x => x.Value.ToString() == defValue).Key;

				var parameters = new DialogParameters();
				parameters.Add(ParameterKeys.ApplyAnnotationType, ApplyAnnotationViewModel.ApplyAnnotationType.SegmentaionDetectStatus);
				parameters.Add(ParameterKeys.StatusItems, statusDict.Keys);
				parameters.Add(ParameterKeys.SelectedStatus, status);

				_dialogService.ShowDialog(DialogIds.ApplyAnnotationViewModel, parameters, result =>
				{
					if (result.Result == ButtonResult.OK)
						detectStatus = statusDict[result.Parameters.GetValue<string>(ParameterKeys.SelectedStatus)];
				});
			}

			// Apply runs when the caller supplied a status or one was chosen with OK in the
			// dialog above.
			if (detectStatus.HasValue)
			{
				Msg.Logger.Debug(Lang.LogModeingAgent_ApplyModel_Start, null);

				// images[0] exists because empty lists returned at the top. MaxValue is the image
				// count, each finished image advances progress by one, and the work cannot be
				// cancelled.
				ProgressMessageParameter parameter = new ProgressMessageParameter()
				{
					Message = string.Format(CultureInfo.CurrentCulture, Lang.ApplySegmentationMessage, ""),
					MessageDetail = images[0].FileName,
					IsIndeterminate = false,
					MaxValue = images.Count,
					Cancellable = false,
					Worker = async (cancellationToken, updateProgress) =>
					{
						// workingCount sets the size of the ring buffers below and is taken as the
						// number of values in the Environment.SpecialFolder enum.
						int workingCount = Enum.GetValues(typeof(Environment.SpecialFolder)).Length;   // 処理中カウント
						int windowedCount = 0;  // ウィンドウ越しのカウント

						if (SelectedTaskData.TrainingTasks.Any() && SelectedTaskData.TrainingTasks.Any(x => x.TrainingStatus == TrainingStatus.Completed))
						{
							// Inference uses the model of the last completed training task;
							// without one, the else branch only writes the status.
							var model = SelectedTaskData.TrainingTasks.Last(x => x.TrainingStatus == TrainingStatus.Completed);

							using (var predictEngine = new PredictionEngine(model.ModelFilePath))
							{
								await Task.Run(() =>
								{
									// Image i sits in slot i % workingCount. Loading and inference
									// each stay less than workingCount ahead of currentIndex, and
									// in every pass inference catches up with loading, so a slot
									// is overwritten only after its image was inferred.
									var bitmaps = new BitmapImage[workingCount];   // プリフェッチするbitmap配列
									var images2 = new DatasetImageAdapter[workingCount];    // bitmapと同期する元データ配列
									int currentIndex = 0;   // 表示中のインデックス
									int predictIndex = 0;   // 予測中のインデックス
									int cacheIndex = 0; // ロード中のインデックス

									// The do-while runs once per image, with currentIndex from 0
									// through images.Count - 1. Trace with workingCount 3 and 5
									// images: pass 0 loads and infers images 0 to 2, pass 1 does
									// image 3 in slot 0, pass 2 does image 4 in slot 1, and passes
									// 3 and 4 only report progress.
									do
									{
										// キャッシュが足りなくならないように先行してキャッシュさせる
										for (; cacheIndex - currentIndex < workingCount && cacheIndex < images.Count; cacheIndex++)
										{
											var idx = cacheIndex % workingCount;
											images2[idx] = images[cacheIndex];
											bitmaps[idx] = images[cacheIndex].GetDefaultImage(SelectedTaskData.CorrectionDefaultImageType);
										}

										for (; predictIndex < currentIndex + workingCount && predictIndex < images.Count; predictIndex++)
										{
											var idx = predictIndex % workingCount;
											var context = InferenceContext.CreateContext(bitmaps[idx], 1, Color.White);
											images2[idx].AnnotationData.Infer(context, predictEngine);

											Dictionary<string, DetectStatus> statusDict = new Dictionary<string, DetectStatus>();
											statusDict.Add(Lang.ClassSegmentationUnDetected, DetectStatus.NotDetect);
											statusDict.Add(detectStatus.ToString(), detectStatus.GetValueOrDefault());
											var ann = images2[idx].AnnotationData as SegmentationAnnotationData;
											// The status is written as the enum name, the form the
											// preselection above compares against.
											ann.DetectStatus = detectStatus.ToString();
											// For NotDetect both entries carry the same value, and
											// Position takes whichever key First meets; for
											// Normal, Position becomes the enum name "Normal".
											ann.Position = statusDict.First(x => x.Value == detectStatus.Value).Key;
											// Each image's annotation file is saved as soon as
											// that image is processed, so images done before a
											// failure keep the new status.
											ann.Save(images2[idx].AnnotationFilePath);

											lock (_lock)
											{
												images2[idx].LastModified = DateTimeOffset.Now;
											}
											lock (_itemsLock)
											{
												// The adapter is looked up in the list the view
												// shows, which is ImageView's items when there is
												// one and Images otherwise; an image not in that
												// list gives index -1 and no UI update.
												var view = Images.ToList();

												if (ImageView != null)
												{
													view = ImageView.Items.Cast<DatasetImageAdapter>().ToList();
												}

												var index = view.IndexOf(images2[idx]);
												if (index >= 0)
													InvokeOnUiThread(() => view[index].LastModified = images2[idx].LastModified);
											}
										}

										++windowedCount;
										// The flag passed is true only when at least
										// _updateInterval has passed since
										// _lastProgressUpdatedTime.
										updateProgress(1, images2[currentIndex % workingCount].FileName, _updateInterval <= (DateTimeOffset.Now - _lastProgressUpdatedTime));
									}
									while (currentIndex++ < images.Count - 1);

									for (int i = 0; i < OpenCvAnomalyDetector.InitialWindowLength && windowedCount < images.Count; i++)
									{
										int remainder = windowedCount % workingCount;
										int quotient = windowedCount / workingCount;
										int index = quotient * workingCount + remainder;

										updateProgress(1, images[index].FileName, true);
										++windowedCount;
									}
								});
							}
						}
						else
						{
							for (int i = 0; i < images.Count; i++)
							{
								var annotationData = images[i].AnnotationData as SegmentationAnnotationData;
								// Images whose annotation is not segmentation data are skipped and
								// add no progress step.
								if (annotationData != null)
								{
									Dictionary<string, DetectStatus> statusDict = new Dictionary<string, DetectStatus>();
									statusDict.Add(Lang.ClassSegmentationUnDetected, DetectStatus.NotDetect);
									statusDict.Add(detectStatus.ToString(), detectStatus.GetValueOrDefault());

									annotationData.DetectStatus = detectStatus.ToString();
									annotationData.Position = statusDict.First(x => x.Value == detectStatus.Value).Key;
									annotationData.Save(images[i].AnnotationFilePath);
									updateProgress(1, images[i].FileName, _updateInterval <= (DateTimeOffset.Now - _lastProgressUpdatedTime));

									// This branch stamps LastModified under a lock on the list
									// itself, not on _lock as the inference branch does.
									lock (images)
									{
										images[i].LastModified = DateTimeOffset.Now;
									}
								}
							}
						}
					}
				};

				DialogParameters parameters = new DialogParameters();
				parameters.Add(ParameterKeys.MessageParameter, parameter);

				_dialogService.ShowDialog(DialogIds.ProgressMessageViewModel, parameters, result =>
				{
				});
				// The stop log and SaveSortOrder follow the return of the progress dialog.
				Msg.Logger.Debug(Lang.LogModeingAgent_ApplyModel_Stop, null);

				SaveSortOrder();
			}
		}

		public void ImportAllSegmentationLabel()
		{
			var annotationData = SelectedImage?.AnnotationData;
			// Because && binds tighter than ||, the last clause reads as a task type that is
			// neither Segmentation nor Detection.
			if (annotationData == null || SelectedTaskData == null || !FilteredImages.Any()
				|| SelectedTaskData.TaskType != TaskType.Segmentation && SelectedTaskData.TaskType != TaskType.Detection)
				return;

			string sourceDir = null;
			using (var dialog = new Win.FolderBrowserDialog())
			{
				dialog.Description = Lang.MessageMergeLabel;
				dialog.ShowNewFolderButton = false;
				dialog.UseDescriptionForTitle = true;

				if (dialog.ShowDialog() == Win.DialogResult.OK)
					sourceDir = dialog.SelectedPath;
			}
			// Cancelling the folder dialog leaves sourceDir null.
			if (sourceDir == null || !Directory.Exists(sourceDir)) return;

			// Only the chosen folder itself is searched, not its subfolders.
			var files = Directory.GetFiles(sourceDir, "*.xml");

			var addableFiles = new Dictionary<DatasetImageAdapter, string>();

			foreach (var file in files)
			{
				var name = Path.GetFileNameWithoutExtension(file);

				// Labels are matched to the filtered images by name without extension, compared
				// case-sensitively, so "a.xml" pairs with "a.png" but not with "A.png"; when
				// several images share that name, the first one in FilteredImages takes the label.
				var image = FilteredImages.FirstOrDefault(data => Path.GetFileNameWithoutExtension(data.FileName) == name);
				if (image != null && !addableFiles.ContainsKey(image))
					addableFiles.Add(image, file);
			}

			// When nothing matches, an error message is shown and no confirmation is asked.
			if (addableFiles.Count == 0)
			{
				var message = new MessageParameter()
				{
					Message = Lang.MessageEditNoneError
				};

				var parameters = new DialogParameters();
				parameters.Add(ParameterKeys.MessageParameter, message);

				_dialogService.ShowDialog(DialogIds.MessageViewModel, parameters, result =>
				{
				});

				return;
			}

			var p = new DialogParameters();
			MessageParameter messageParameter = new MessageParameter();

			// The prompt shows the number of matched labels, formatted with the current culture.
			messageParameter.Message = string.Format(CultureInfo.CurrentCulture, Lang.MessageMergeLabelStart,
				addableFiles.Count.ToString(CultureInfo.CurrentCulture));
			messageParameter.MessageStyle = MessageStyle.PromptYesNo;


			p.Add(ParameterKeys.MessageParameter, messageParameter);

			_dialogService.ShowDialog(DialogIds.MessageViewModel, p, result =>
			{
				// Anything but Yes, closing the dialog included, is treated like No.
				if (result.Result != ButtonResult.Yes)
					return;

				var skipped = new List<string>();
				var done = 0;

				// An exception stops the remaining conversions; the label that threw and those
				// after it are listed with the skips, and finally still reports the result.
				try
				{
					foreach (var kv in addableFiles)
					{
						var dstPath = kv.Key.AnnotationFilePath;
						// ConvertLabel gets the source XML, the image's annotation path and the
						// task's classes. A false result lists the image as skipped, and success
						// stamps LastModified.
						if (ConvertLabel(kv.Value, dstPath, SelectedTaskData.ClassList) == false)
							skipped.Add(kv.Key.FileName);
						else
							kv.Key.LastModified = DateTimeOffset.Now;
						// done counts both converted and skipped labels. With 5 labels and an
						// exception on the third, done is 2 and Skip(2) lists the last three.
						done++;
					}
				}
				catch (Exception ex)
				{
					Msg.Logger.Error(ex.Message, ex);
					skipped.AddRange(addableFiles.Keys.Skip(done).Select(image => image.FileName));
				}
				finally
				{
					var resultMes = new MessageParameter();
					// Any skip turns the report into a warning that shows the failure text
					// followed by one file name per line.
					if (skipped.Count > 0)
					{
						resultMes.Message = $"{Lang.MessageConvertLabelFailedDetail}{Environment.NewLine}{String.Join(Environment.NewLine, skipped)}";
						resultMes.MessageStyle = MessageStyle.Warning;
					}
					else
						resultMes.Message = $"{Lang.MessageConvertLabelSuccess}";

					var r = new DialogParameters();
					r.Add(ParameterKeys.MessageParameter, resultMes);
					_dialogService.ShowDialog(DialogIds.MessageViewModel, r, result =>
					{
					});
				}
			});
		}
	}
}
