/*
 * Code-behind for the dataset rename view; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.ModelingTool.Views
{
	/// <summary>
	/// RenameDatasetView.xaml 的交互逻辑
	/// </summary>
	public partial class RenameDatasetView : UserControl
	{
		public RenameDatasetView()
		{
			InitializeComponent();
		}
	}
}
