/*
 * Code-behind for the workspace rename view; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.ModelingTool.Views
{
	/// <summary>
	/// RenameWorkspaceView.xaml 的交互逻辑
	/// </summary>
	public partial class RenameWorkspaceView : UserControl
	{
		public RenameWorkspaceView()
		{
			InitializeComponent();
		}
	}
}
