/*
 * Backs a modal dialog that lets the user pick an annotation status text and, for training, a
 * random ratio, then hands both back to the caller. OnDialogOpened reads from the dialog
 * parameters the kind of annotation, the choice list, the random flag and the preselected text. It
 * also sets the title and the message for that kind, and makes the window non-resizable and
 * centred on its owner. OK closes with the selected text and RandomValue under the same public
 * keys, and Cancel closes with no parameters. ViewRandomSetting is computed, so each setter it
 * depends on raises its change notice by hand.
 */
using System;
using System.Collections.Generic;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using System.Windows;
using Prism.Logging;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using System.Collections;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    public class ApplyAnnotationViewModel : DialogWindowViewModel
    {
        /// <summary>
        /// Keys shared with the caller: the type, list, random flag and selected text are read on
        /// open, while SelectedAnnotationStatusTextKey and RandomSettingValueKey are written on OK,
        /// so the selected text uses one key in both directions.
        /// </summary>
        public const string ApplyAnnotationTypeKey = nameof(ApplyAnnotationTypeKey);
        public const string AnnotationStatusTextListKey = nameof(AnnotationStatusTextListKey);
        public const string UseRandomKey = nameof(UseRandomKey);
        public const string RandomSettingValueKey = nameof(RandomSettingValueKey);
        public const string SelectedAnnotationStatusTextKey = nameof(SelectedAnnotationStatusTextKey);

        /// <summary>
        /// 選択した着目情報テキスト
        /// </summary>
        private string _SelectedAnnotationStatusText;
        public string SelectedAnnotationStatusText
        {
            get { return _SelectedAnnotationStatusText; }
            set
            {
                SetProperty(ref _SelectedAnnotationStatusText, value);
                // ViewRandomSetting compares against this text, so the view must be told to
                // re-read it whenever the selection changes.
                RaisePropertyChanged("ViewRandomSetting");
            }
        }

        /// <summary>
        /// 着目情報テキストリスト
        /// </summary>
        private IEnumerable<string> _AnnotationStatusTextList;
        public IEnumerable<string> AnnotationStatusTextList
        {
            get { return _AnnotationStatusTextList; }
            set { SetProperty(ref _AnnotationStatusTextList, value); }
        }

        /// <summary>
        /// トレーニング画像の振り分け方
        /// </summary>
        private bool _UseRandom;
        public bool UseRandom
        {
            get { return _UseRandom; }
            // Set only from OnDialogOpened and only for Train. For the other kinds it keeps its
            // field value, which is false on a fresh instance.
            private set { SetProperty(ref _UseRandom, value); RaisePropertyChanged("ViewRandomSetting"); }
        }

        /// <summary>
        /// ランダムの設定行表示の可否
        /// </summary>
        public bool ViewRandomSetting
        {
            get
            {
                // True only when all three conditions hold: the kind is Train, UseRandom is set,
                // and the selected text equals the training annotation text read from resources.
                // For example, Train with UseRandom true but another status selected returns false
                // and hides the random row.
                switch (_ApplyAnnotationType)
                {
                    case ApplyAnnotationType.Train:
                        if (UseRandom)
                        {
                            var trainAnnotationText = AppResource.GetValue<string>(ResourceKeys.TrainAnnotationTextKey);
                            if (SelectedAnnotationStatusText == trainAnnotationText)
                            {
                                return true;
                            }
                        }
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// ランダムの割合値
        /// </summary>
        private int _RandomValue = 100;
        /// <summary>
        /// Starts at 100, the first entry of RandomValueList. ExecuteOK returns it even when the
        /// random row is hidden.
        /// </summary>
        public int RandomValue
        {
            get { return _RandomValue; }
            set { SetProperty(ref _RandomValue, value); }
        }

        /// <summary>
        /// 表示リスト
        /// </summary>
        private IReadOnlyList<int> _RandomValueList = new List<int>() { 100, 90, 80, 70, 60, 50, 40, 30, 20, 10, 5, 1 };
        /// <summary>
        /// Twelve choices, from 100 down to 1.
        /// </summary>
        public IReadOnlyList<int> RandomValueList
        {
            get { return _RandomValueList; }
            set { SetProperty(ref _RandomValueList, value); }
        }

        /// <summary>
        /// 説明のメッセージ
        /// </summary>
        private string _MessageText;
        public string MessageText
        {
            get { return _MessageText; }
            set { SetProperty(ref _MessageText, value); }
        }

        // コマンド
        public DelegateCommand OKCommand { get; }
        public DelegateCommand CancelCommand { get; }

        private IResourceReader AppResource;

        /// <summary>
        /// 付与種別
        /// </summary>
        public enum ApplyAnnotationType
        {
            /// <summary>
            /// トレーニング
            /// </summary>
            Train,
            /// <summary>
            /// セグメンテーション検出状態
            /// </summary>
            SegmentaionDetectStatus,
            /// <summary>
            /// 分類クラス
            /// </summary>
            ClassificationClass,
        }
        /// <summary>
        /// Not a notifying property. Changing it raises no notice of its own.
        /// </summary>
        private ApplyAnnotationType _ApplyAnnotationType;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="resourceReader"></param>
        public ApplyAnnotationViewModel(IResourceReader resourceReader)
        {
            AppResource = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

            OKCommand = new DelegateCommand(ExecuteOK);
            CancelCommand = new DelegateCommand(ExecuteCancel);
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters == null) { throw new ArgumentNullException("parameters"); }

            Title = AppResource.GetValue<string>(ResourceKeys.ApplyAnnotationTitleKey);
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = FramelessWindowStartupLocation.CenterOwner;
            // The kind is stored before UseRandom and SelectedAnnotationStatusText are set, so
            // their change notices make ViewRandomSetting be re-read against the new kind.
            _ApplyAnnotationType = parameters.GetValue<ApplyAnnotationType>(ApplyAnnotationTypeKey);
            AnnotationStatusTextList = parameters.GetValue<IEnumerable<string>>(AnnotationStatusTextListKey);
            // Only Train takes the random flag from the parameters; other kinds never read
            // UseRandomKey.
            if (_ApplyAnnotationType == ApplyAnnotationType.Train) { UseRandom = parameters.GetValue<bool>(UseRandomKey); }
            SelectedAnnotationStatusText = parameters.GetValue<string>(SelectedAnnotationStatusTextKey);
            // Each of the three kinds gets its own message text; for any other value MessageText
            // is left unchanged.
            switch (_ApplyAnnotationType)
            {
                case ApplyAnnotationType.Train:
                    MessageText = AppResource.GetValue<string>(ResourceKeys.ApplyAnnotationTrainMessageKey);
                    break;
                case ApplyAnnotationType.ClassificationClass:
                    MessageText = AppResource.GetValue<string>(ResourceKeys.ApplyAnnotationClassificationClassMessageKey);
                    break;
                case ApplyAnnotationType.SegmentaionDetectStatus:
                    MessageText = AppResource.GetValue<string>(ResourceKeys.ApplyAnnotationDectectStatusMessageKey);
                    break;
            }
        }

        /// <summary>
        /// OKボタンをクリック時の処理。
        /// </summary>
        private void ExecuteOK()
        {
            // Both values are always added, so the caller can read RandomSettingValueKey even when
            // the random row was never shown.
            var result = new DialogResult(ButtonResult.OK);
            result.Parameters.Add(SelectedAnnotationStatusTextKey, SelectedAnnotationStatusText);
            result.Parameters.Add(RandomSettingValueKey, RandomValue);
            Close(result);
        }

        /// <summary>
        /// Cancelボタンをクリック時の処理。
        /// </summary>
        private void ExecuteCancel()
        {
            // Cancel returns a result with no parameters, so the caller gets neither the text nor
            // the ratio.
            Close(new DialogResult(ButtonResult.Cancel));
        }
    }
}
