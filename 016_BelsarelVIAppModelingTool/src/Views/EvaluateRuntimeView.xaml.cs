/*
 * Code-behind for the evaluation runtime view; its constructor only loads the content declared in
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Belsarel.VI.App.ModelingTool.Models;
using Prism.Services.Dialogs;
using RoslynPad.Editor;
using Belsarel.VI.App.ModelingTool.ViewModels;

namespace Belsarel.VI.App.ModelingTool.Views
{
	/// <summary>
	/// EvaluateRuntimeView.xaml 的交互逻辑
	/// </summary>
	public partial class EvaluateRuntimeView : UserControl
	{
		public EvaluateRuntimeView()
		{
			InitializeComponent();


		}

	}
}
