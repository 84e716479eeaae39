/*
 * Code-behind for a user control with no logic of its own; its constructor only builds the content
 * declared in the paired XAML markup.
 */
using System.Drawing.Imaging;
using System.Windows.Controls;
using System.Windows;


using Prism.Mvvm;

using Belsarel.VI.App.Common;

namespace Belsarel.VI.App.Common.Components.Prism.Views.Information.Contents
{
    /// <summary>
    /// RuleBaseParameterView.xaml の相互作用ロジック
    /// </summary>
    public partial class RuleBaseParameterView : UserControl
    {
        //**********************************************************************
        /// <summary>
        /// コンストラクタ
        /// </summary>
        //**********************************************************************
        public RuleBaseParameterView()
        {
            // Must stay in the constructor, because it creates the elements described in the XAML.
            InitializeComponent();
        }
    }
}
