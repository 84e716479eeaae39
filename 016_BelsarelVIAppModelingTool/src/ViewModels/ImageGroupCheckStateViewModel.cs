using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Logging;
using Prism.Mvvm;
using System;
using System.Collections.Generic;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// 이미지 그룹 체크 상태 뷰모델입니다.
    /// </summary>
    public class ImageGroupCheckStateViewModel : BindableBase
    {
        #region Event

        /// <summary>
        /// 체크 상태 변경 이벤트
        /// </summary>
        public event EventHandler CheckStateChanged;

        #endregion

        #region Field

        /// <summary>
        /// 체크 여부
        /// </summary>
        private bool? isChecked;

        /// <summary>
        /// 자료 집합
        /// </summary>
        private Dataset dataset;

        /// <summary>
        /// 이미지 그룹
        /// </summary>
        private DatabaseImageGroup imageGroup;

        /// <summary>
        /// 선택된 이미지들
        /// </summary>
        private IReadOnlyList<DatabaseImage> SelectedImages;

        #endregion

        #region Property

        /// <summary>
        /// 이름
        /// </summary>
        public string Name => this.imageGroup.Name;

        /// <summary>
        /// 체크 여부
        /// </summary>
        public bool? IsChecked
        {
            get => isChecked;
            set
            {
                // The comparison is taken before SetProperty overwrites the field, so
                // CheckStateChanged fires only on a real change, including a change to or from
                // null.
                var raiseEvent = (isChecked != value);
                this.SetProperty(ref isChecked, value);

                if (raiseEvent)
                {
                    this.CheckStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// 이미지 그룹 체크 상태 뷰모델 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        /// <param name="dataset">자료 집합</param>
        /// <param name="imageGroup">이미지 그룹</param>
        /// <param name="selectedImages">선택된 이미지들</param>
        /// <exception cref="ArgumentNullException">dataset이나 imageGroup이나 selectedImagse이 null인 경우</exception>
        public ImageGroupCheckStateViewModel(Dataset? dataset, DatabaseImageGroup? imageGroup, IReadOnlyList<DatabaseImage>? selectedImages)
        {
            this.dataset = dataset ?? throw new ArgumentNullException(nameof(dataset));
            this.imageGroup = imageGroup ?? throw new ArgumentNullException(nameof(imageGroup));
            this.SelectedImages = selectedImages ?? throw new ArgumentNullException(nameof(selectedImages));

            // No handler can be attached yet inside the constructor, so setting the initial state
            // here raises no CheckStateChanged.
            this.UpdateCheckState();
        }

        #endregion

        #region Method

        /// <summary>
        /// 적용합니다.
        /// </summary>
        public void Apply()
        {
            // true adds every selected image to the group and false removes them all. null leaves
            // the group unchanged.
            switch (this.IsChecked)
            {
                case true:
                    LogManager.Logger.Information("Add to ImageGroup, {ImageGroup}", (Exception?)null);

                    // 추가
                    this.dataset.AddImagesToImageGroup(this.imageGroup, this.SelectedImages);
                    LogManager.Logger.Information("Added to ImageGroup, {ImageGroup}", (Exception?)null);
                    break;
                case false:
                    LogManager.Logger.Information("Remove from ImageGroup, {ImageGroup}", (Exception?)null);

                    // 삭제
                    this.dataset.RemoveImagesInImageGroup(this.imageGroup, this.SelectedImages);
                    LogManager.Logger.Information("Removed from ImageGroup, {ImageGroup}", (Exception?)null);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 체크 상태를 갱신합니다.
        /// </summary>
        private void UpdateCheckState()
        {
            // The state covers the whole selection as one value. Apply later writes it back for
            // that same selection.
            this.IsChecked = this.dataset.ContainsImagesInImageGroup(this.imageGroup, this.SelectedImages);
        }
        #endregion
    }
}
