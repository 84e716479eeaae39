/*
 * Switches the view model's Editable flag from input: entering the control grabs keyboard focus
 * and enables editing, holding either Ctrl key disables it, and any key release enables it again.
 */
using System;

using System.Windows.Controls;
using System.Windows.Input;

using Belsarel.VI.App.ModelingTool.ViewModels;

namespace Belsarel.VI.App.ModelingTool.Views
{
	/// <summary>
	/// EditSubImageView.xaml の相互作用ロジック
	/// </summary>
	public partial class EditSubImageView : UserControl
	{
		private EditSubImageViewModel viewModel;

		// Constructors

		public EditSubImageView()
		{
			InitializeComponent();

			// The view model is captured once, from whatever DataContext is set after
			// InitializeComponent.
			if (DataContext is EditSubImageViewModel vm) {
				viewModel = vm;
			}
		}

		// Event Handlers

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			Focus();	// 他のコントロールからキー イベントを奪う必要がある
			viewModel.Editable = true;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch ((e switch { null => throw new ArgumentNullException("e"), _ => e }).Key) {
				case Key.LeftCtrl:
				case Key.RightCtrl:
					viewModel.Editable = false;
					break;
			}
		}

		/// <summary>
		/// Any released key, not just Ctrl, re-enables editing.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			viewModel.Editable = true;
		}
	}
}
