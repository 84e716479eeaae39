/*
 * Code-behind for the image directory import view; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.ModelingTool.Views
{
	/// <summary>
	/// ImportImageDirectoryView.xaml 的交互逻辑
	/// </summary>
	public partial class ImportImageDirectoryView : UserControl
	{
		public ImportImageDirectoryView()
		{
			InitializeComponent();
		}
	}
}
