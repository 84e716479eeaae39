/*
 * Runs the evaluation dialog on a working copy of a project's task data set. On open, it takes the
 * project from the dialog parameters, saves the task data set as a JSON snapshot, deserializes a
 * separate working copy from it, and navigates the content region to EvaluateRuntimeContentView.
 * The lock and edit flags and a close callback go along with that navigation. When the content
 * view calls the callback, any edits to the copy are detected, the user confirms whether to keep
 * them, the runtime directory is cleaned, and the dialog closes.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.ModelingTool.Views;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Serialization;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Windows;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// 평가 실행 대화상자 화면 뷰모델입니다.
    /// </summary>
    public class EvaluateRuntimeViewModel : DialogWindowViewModel
    {
        #region Field

        /// <summary>
        /// 수신 매개 변수 자료 집합 잠금 여부
        /// </summary>
        public const string IsLockedDatasetParameter = "IsLockedDatasetParameter";
        /// <summary>
        /// Read from the incoming dialog parameters and passed on unchanged to the content view,
        /// the same as IsLockedDatasetParameter.
        /// </summary>
        public const string IsEditableParameter = "IsEditableParameter";

        /// <summary>
        /// 응용 프로그램 설정 인스턴스
        /// </summary>
        private AppConfig AppConfig;

        /// <summary>
        /// 리소스
        /// </summary>
        private IResourceReader resourceReader;

        /// <summary>
        /// 대화상자 서비스
        /// </summary>
        private IDialogService dialogService;

        /// <summary>
        /// 프로젝트
        /// </summary>
        private Project project;

        /// <summary>
        /// 작업 집합 초기값
        /// </summary>
        private string taskDataSetJsonString;

        /// <summary>
        /// 작업 집합
        /// </summary>
        private TaskDataSet taskDataSet;

        /// <summary>
        /// 모두 닫기 명령 실행 액션
        /// </summary>
        private Action closeAllCommandAction;

        #endregion

        #region Constructor

        /// <summary>
        /// 평가 실행 대화상자 화면 뷰모델 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        /// <param name="appConfig">응용 프로그램 설정 인스턴스</param>
        /// <param name="resourceReader">리소스 리더</param>
        /// <param name="dialogService">대화상자 서비스</param>
        public EvaluateRuntimeViewModel(AppConfig? appConfig, IResourceReader? resourceReader, IDialogService? dialogService)
        {
            this.AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            this.dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            this.WindowState = WindowState.Maximized;

            // Created once and kept in a field, so the one delegate handed to the content view is
            // the only path to the close logic below.
            this.closeAllCommandAction = new Action(this.CloseAllCommandAction);
        }

        #endregion

        #region Method

        /// <inheritdoc/>
        public override void OnDialogOpened(IDialogParameters? parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            this.Title = this.resourceReader.GetValue<string>(StringTable.ViewTitleKeyEvaluateRuntime);

            // Stays false until CloseAllCommandAction runs, so the dialog cannot close without the
            // change check and runtime cleanup.
            this.CanClose = false;

            this.project = parameters.GetValue<Project>(Project.RuntimeProjectParameter);
            // The JSON string is the baseline for detecting changes. Deserializing it builds a
            // separate object graph, so edits reach project.TaskDataSet only if the user accepts
            // them later.
            this.taskDataSetJsonString = JsonSerializer.ToJsonString(this.project.TaskDataSet) ?? "";
            // A null deserialization result aborts opening with InvalidOperationException.
            this.taskDataSet = JsonSerializer.FromJsonString<TaskDataSet>(this.taskDataSetJsonString) ??
                throw new InvalidOperationException();

            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("RegionManager", this.RegionManager);
            navigationParameters.Add("SelectedProject", this.project);
            navigationParameters.Add(TaskDataSet.TaskDataSetParameter, this.taskDataSet);
            navigationParameters.Add(EvaluateRuntimeContentViewModel.CloseActionParameter, this.closeAllCommandAction);
            navigationParameters.Add(IsLockedDatasetParameter, parameters.GetValue<bool>(IsLockedDatasetParameter));
            navigationParameters.Add(IsEditableParameter, parameters.GetValue<bool>(IsEditableParameter));

            this.RegionManager.RequestNavigate(RegionNames.EvaluateRuntimeContent, nameof(EvaluateRuntimeContentView), navigationParameters);
        }

        /// <summary>
        /// 모두 닫기 명령 실행 액션
        /// </summary>
        private void CloseAllCommandAction()
        {
            // Set inside the dialog callback and read after it, which relies on ShowDialog being
            // modal so the callback has finished first.
            var isUpdated = false;

            // Equal serialized text counts as unchanged: no prompt is shown and the dialog closes
            // with Cancel.
            if (JsonSerializer.ToJsonString(this.taskDataSet) != taskDataSetJsonString)
            {
                var dialogParameters = new DialogParameters
                {
                    {
                        MessageDialogWindow.MessageParameterKey, new MessageParameter
                        {
                            Message = resourceReader.GetValue<string>(StringTable.EvaluateRuntimeDialogMessage),
                            MessageStyle = MessageStyle.OKCancel
                        }
                    }
                };

                dialogService.ShowDialog(nameof(MessageDialogWindow), dialogParameters, (result) =>
                {
                    if (result.Result == ButtonResult.OK)
                    {
                        // Puts the edited working copy itself into the project, replacing the
                        // original data set.
                        this.project.TaskDataSet = this.taskDataSet;
                        isUpdated = true;
                    }
                });
            }

            try
            {
                // Runs whether or not the changes were kept. A failure is only logged, so closing
                // still goes ahead.
                project.CleanRuntimeDirectory();
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error(StringTable.RuntimeRestoreError, exception);
            }
            // Must be set before Close, which is blocked while CanClose is false.
            this.CanClose = true;

            // OK is returned only when there were changes and the user confirmed them. Every other
            // case closes with Cancel.
            if (isUpdated)
            {
                this.Close(new DialogResult(ButtonResult.OK));
            }
            else
            {
                this.Close(new DialogResult(ButtonResult.Cancel));
            }
        }
        #endregion
    }
}
