/*
 * Code-behind for the project list view; its constructor only loads the content declared in its
 * XAML.
 */
using CommonServiceLocator;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.ModelingTool.ViewModels;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.ModelingTool.Views
{
	/// <summary>
	/// ProjectListView.xaml 的交互逻辑
	/// </summary>
	public partial class ProjectListView : UserControl
	{
		public ProjectListView()
		{
			InitializeComponent();
		}
	}
}
