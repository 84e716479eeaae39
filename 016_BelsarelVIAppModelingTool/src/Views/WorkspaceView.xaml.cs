/*
 * Code-behind for the workspace view; its constructor only loads the content declared in its XAML.
 */
using CommonServiceLocator;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.ModelingTool.Views
{
	/// <summary>
	/// WorkspaceView.xaml 的交互逻辑
	/// </summary>
	public partial class WorkspaceView : UserControl
	{
		public WorkspaceView()
		{
			InitializeComponent();
		}
	}
}
