using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.IO;
using Belsarel.VI.App.Common;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// 이미지 디렉터리 가져오기 뷰모델입니다.
    /// </summary>
    public class ImportImageDirectoryViewModel : DialogWindowViewModel
    {
        #region Enumeration

        /// <summary>
        /// 가져오기 형식을 정의합니다.
        /// </summary>
        public enum ImportType
        {
            /// <summary>
            /// 상위 이름과 결합
            /// </summary>
            CombineDirectoryName,

            /// <summary>
            /// 디렉터리 이름 무시
            /// </summary>
            IgnoreDirectoryName
        }
        #endregion

        #region Field

        /// <summary>
        /// 수신 매개 변수 예시 파일 경로
        /// </summary>
        public const string SampleFilePathParameter = "SampleFilePathParameter";

        /// <summary>
        /// 수신 매개 변수 가져오기 유형
        /// </summary>
        public const string ImportTypeParameter = "ImportTypeParameter";

        /// <summary>
        /// 수신 매개 변수 하위 디렉터리 무시 여부
        /// </summary>
        public const string IgnoreSubDirectoryParameter = "IgnoreSubDirectoryParameter";

        /// <summary>
        /// 상위 이름과 결합
        /// </summary>
        private bool isCheckedCombineDirectoryName = true;

        /// <summary>
        /// 디렉터리 이름 무시
        /// </summary>
        private bool isCheckedIgnoreDirectoryName;

        /// <summary>
        /// 상위 이름과 결합 파일 이름
        /// </summary>
        private string combineDirectoryFileName = "";

        /// <summary>
        /// 디렉터리 이름 무시 파일 이름
        /// </summary>
        private string ignoreDirectoryFileName;

        /// <summary>
        /// 하위 디렉터리 무시 여부
        /// </summary>
        private bool ignoreSubDirectories;

        /// <summary>
        /// 예시 파일 경로
        /// </summary>
        private string sampleFilePath;

        #endregion

        #region Property

        /// <summary>
        /// 상위 이름과 결합 확인 여부
        /// </summary>
        public bool IsCheckedCombineDirectoryName
        {
            get => isCheckedCombineDirectoryName;
            set => SetProperty(ref isCheckedCombineDirectoryName, value);
        }

        /// <summary>
        /// 디렉터리 이름 무시 확인 여부
        /// </summary>
        public bool IsCheckedIgnoreDirectoryName
        {
            get => isCheckedIgnoreDirectoryName;
            set => SetProperty(ref isCheckedIgnoreDirectoryName, value);
        }

        /// <summary>
        /// 상위 이름 포함하는 파일 이름
        /// </summary>
        public string CombineDirectoryFileName
        {
            get => combineDirectoryFileName;
            set => SetProperty(ref combineDirectoryFileName, value);
        }

        /// <summary>
        /// 디렉터리 이름을 무시한 파일 이름
        /// </summary>
        public string IgnoreDirectoryFileName
        {
            get => ignoreDirectoryFileName;
            set => SetProperty(ref ignoreDirectoryFileName, value);
        }

        /// <summary>
        /// 하위 디렉터리 무시 여부
        /// </summary>
        public bool IgnoreSubDirectories
        {
            get => ignoreSubDirectories;
            set => SetProperty(ref ignoreSubDirectories, value);
        }

        /// <summary>
        /// OK 명령 위임
        /// </summary>
        public DelegateCommand OKCommand { get; }

        /// <summary>
        /// 취소 명령 위임
        /// </summary>
        public DelegateCommand CancelCommand { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// 이미지 디렉터리 가져오기 뷰모델 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public ImportImageDirectoryViewModel()
        {
            this.OKCommand = new DelegateCommand(OKCommandAction);
            this.CancelCommand = new DelegateCommand(CancelCommandAction);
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

            sampleFilePath = parameters.GetValue<string>(SampleFilePathParameter);

            // Each opening resets the choice to the combine option, whatever was picked the last
            // time.
            this.IsCheckedCombineDirectoryName = true;
            this.IsCheckedIgnoreDirectoryName = false;
            // This is the preview name for IgnoreDirectoryName and keeps only the last path
            // segment, e.g. "C:\imgs\ok\1.png" gives "1.png".
            this.IgnoreDirectoryFileName = Path.GetFileName(sampleFilePath);

            // Both separator characters are split on, so paths written with either form work. The
            // combine preview joins every segment with '-', e.g. "C:\imgs\ok\1.png" gives
            // "C:-imgs-ok-1.png".
            var directoryNames = sampleFilePath.Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            for (var i = 0; i < directoryNames.Length; i++)
            {
                var directoryName = directoryNames[i];

                // While the name is still empty, a segment is assigned without a '-'. An empty
                // segment, such as one produced by a leading separator, leaves it empty and adds
                // no leading '-'.
                if (string.IsNullOrEmpty(this.CombineDirectoryFileName))
                {
                    this.CombineDirectoryFileName = directoryName;
                }
                else
                {
                    this.CombineDirectoryFileName = this.CombineDirectoryFileName + '-' + directoryName;
                }
            }

            // Sub directories are included by default on every opening.
            IgnoreSubDirectories = false;
        }

        /// <summary>
        /// OK 명령 실행 액션
        /// </summary>
        private void OKCommandAction()
        {
            var result = new DialogResult(ButtonResult.OK);
            // Only the combine flag decides the type. When it is false, the result is
            // IgnoreDirectoryName whatever IsCheckedIgnoreDirectoryName holds.
            result.Parameters.Add(ImportTypeParameter, this.IsCheckedCombineDirectoryName ? ImportType.CombineDirectoryName : ImportType.IgnoreDirectoryName);
            // The caller receives only the two choices and neither preview name.
            result.Parameters.Add(IgnoreSubDirectoryParameter, this.IgnoreSubDirectories);

            this.Close(result);
        }

        /// <summary>
        /// 취소 명령 실행 액션
        /// </summary>
        private void CancelCommandAction()
        {
            // Cancel returns no parameters.
            this.Close(new DialogResult(ButtonResult.Cancel));
        }

        #endregion
    }
}
