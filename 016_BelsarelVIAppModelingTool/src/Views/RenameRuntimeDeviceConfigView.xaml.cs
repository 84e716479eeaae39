/*
 * Code-behind for the runtime device config rename view; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.ModelingTool.Views
{
	/// <summary>
	/// RenameRuntimeDeviceConfigView.xaml 的交互逻辑
	/// </summary>
	public partial class RenameRuntimeDeviceConfigView : UserControl
	{
		public RenameRuntimeDeviceConfigView()
		{
			InitializeComponent();
		}
	}
}
