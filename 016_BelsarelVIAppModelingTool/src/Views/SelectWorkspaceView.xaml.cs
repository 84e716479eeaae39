/*
 * Code-behind for the workspace selection view; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.ModelingTool.Views
{
	/// <summary>
	/// SelectWorkspaceView.xaml 的交互逻辑
	/// </summary>
	public partial class SelectWorkspaceView : UserControl
	{
		public SelectWorkspaceView()
		{
			InitializeComponent();
		}
	}
}
