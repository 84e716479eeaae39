/*
 * Backs a dialog for editing a fixed mask through a FixedMaskEditor that the caller passes in.
 * OnDialogOpened maximizes the window, sets its title from resources and takes the editor from the
 * parameters, so Save and Cancel can reach an editor only after it has run. Each of them acts on
 * that editor, then closes the dialog with OK or Cancel.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Windows;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.Common.Components.Prism
	.ViewModels
{
	public class EditFixedMaskViewModel : DialogWindowViewModel
	{
		private FixedMaskEditor editor;
		private IResourceReader resourceReader;

		public FixedMaskEditor FixedMaskEditor
		{
			get => editor;
			set => SetProperty(ref editor, value);
		}

		public DelegateCommand SaveCommand
		{
			get;
		}

		public DelegateCommand CancelCommand
		{
			get;
		}

		public EditFixedMaskViewModel(
			IResourceReader resourceReader)
		{
			this.resourceReader = resourceReader
				?? throw new ArgumentNullException(nameof(resourceReader));

			this.SaveCommand = new DelegateCommand(this.Save);
			this.CancelCommand = new DelegateCommand(this.Cancel);
		}

		/// <summary>
		/// ダイアログを閉じます。
		/// </summary>
		private void Save()
		{
			// Inverts the mask image in place before saving it; if the editor or its image is
			// null, this step is skipped, but the dialog still closes.
			this.editor?.FixedMaskImage?.BitwiseNot();
			this.editor?.SaveFixedMaskImage();
			this.Close(new DialogResult(ButtonResult.OK));
		}

		/// <summary>
		/// ダイアログを閉じます。
		/// </summary>
		private void Cancel()
		{
			// Has the editor load its mask image again before closing; if there is no editor, only
			// the close happens.
			this.editor?.LoadFixedMaskImage();
			this.Close(new DialogResult(ButtonResult.Cancel));
		}

		/// <inheritdoc/>
		public override void OnDialogOpened(IDialogParameters parameters)
		{
			if (parameters is null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			// ウィンドウ
			//-----------------------
			this.WindowState = WindowState.Maximized;
			this.ResizeMode = System.Windows.ResizeMode.CanResize;
			this.WindowStartupLocation = FramelessWindowStartupLocation
				.CenterScreen;
			this.Title = this.resourceReader.GetValue<string>(
				"App.Dialog.FixedMask.Title");

			// コンポーネント
			//-----------------------
			this.FixedMaskEditor = parameters.GetValue<FixedMaskEditor>(
				"EDIT_FIXED_MASK_EDITOR");
		}

		/// <inheritdoc/>
		public override void OnDialogClosed()
		{
			// NOP
		}
	}
}
