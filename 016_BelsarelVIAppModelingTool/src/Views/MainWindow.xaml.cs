/*
 * Main window, a FramelessWindow whose constructor only loads its XAML content.
 */
using Belsarel.VI.App.Common.Components;

namespace Belsarel.VI.App.ModelingTool.Views
{
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow : FramelessWindow
	{
		public MainWindow()
		{
			InitializeComponent();
		}
	}
}
