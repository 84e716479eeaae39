/*
 * Lays out groups of command items as ArcShape segments on CommandCanvas and rebuilds the whole
 * canvas each time the CommandItemGroups list is replaced. Each group's angle range is split
 * evenly among its items. Each item gets an icon, inside a Border in a Viewbox, as the arc's
 * content, plus its tooltip comment. Disabled items get a grey semi-transparent fill, and only
 * enabled items with a command run it on right-button release.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Settings for one arc segment; MouseUpCommand runs on right-button release, and only when
    /// IsEnable is true.
    /// </summary>
    public class CommandItem
    {
        public string Name { get; set; }
        public Action MouseUpCommand { get; set; }
        public double IconBackGroundCornerRadius { get; set; }
        public Color IconBackGroundColor { get; set; } = Colors.Transparent;

        public double IconImageMargin { get; set; }
        public ImageSource IconImageSource { get; set; }
        public string TooltipComment { get; set; }
        public bool IsEnable { get; set; } = true;
        public bool IsHalfSize { get; set; }
    }

    /// <summary>
    /// StartAngle and EndAngle bound the arc the group's items share; they may be given in either
    /// order.
    /// </summary>
    public class CommandItemGroup
    {
        public List<CommandItem> CommandItems { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
    }

    /// <summary>
    /// CommandCircle.xaml の相互作用ロジック
    /// </summary>
    public partial class CommandCircle : UserControl
    {
        /// <summary>
        /// Rebuilds only when a different list is assigned; adding to or editing the current list
        /// in place does not redraw.
        /// </summary>
        public static readonly DependencyProperty CommandItemGroupsProperty =
            DependencyProperty.Register("CommandItemGroups",
                                        typeof(List<CommandItemGroup>),
                                        typeof(CommandCircle),
                                        new PropertyMetadata(null, (s, e) =>
                                        {
                                            if(s is CommandCircle cc)
                                            {
                                                cc.CreateCommand();
                                            }
                                        }));

        public List<CommandItemGroup> CommandItemGroups
        {
            get { return (List<CommandItemGroup>)this.GetValue(CommandItemGroupsProperty); }
            set { this.SetValue(CommandItemGroupsProperty, value); }
        }

        public CommandCircle()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clearing first means a null list leaves the canvas empty and no segments from a previous
        /// list remain.
        /// </summary>
        private void CreateCommand()
        {
            this.CommandCanvas.Children.Clear();
            if (CommandItemGroups == null) return;


            foreach ( var group in CommandItemGroups)
            {
                double startAngle = group.StartAngle;
                double endAngle = group.EndAngle;
                // Swaps the angles so the range is increasing; for example 270 to 90 becomes 90 to
                // 270.
                if (startAngle > endAngle)
                {
                    startAngle = group.EndAngle;
                    endAngle = group.StartAngle;
                }

                // Even share per item; for example 0 to 180 with three items gives 0-60, 60-120
                // and 120-180. With no items, the double division does not throw and the loop adds
                // nothing.
                double size = (endAngle - startAngle) / group.CommandItems.Count;

                for (int i = 0; i < group.CommandItems.Count; i++)
                {
                    var item = group.CommandItems[i];
                    var s = startAngle + size * i;
                    double sa = s;


                        // The Viewbox wraps the bordered icon image and is handed to the arc as
                        // its content.
                        Viewbox content = new Viewbox();
                        Border iconBackGround = new Border()
                        {
                            CornerRadius = new CornerRadius(item.IconBackGroundCornerRadius),
                            Background = new SolidColorBrush(item.IconBackGroundColor)
                        };
                        content.Child = iconBackGround;
                        iconBackGround.Child = new Image()
                        {
                            Source = item.IconImageSource,
                            Margin = new Thickness(item.IconImageMargin)
                        };


                        var shape = new ArcShape()
                        {
                            StartAngle = sa,
                            EndAngle = sa + size,
                            ContentElement = content,
                            Comment = item.TooltipComment
                        };

                    // A disabled item is drawn greyed out here, and the handler below is attached
                    // only to enabled items.
                    if (item.IsEnable == false)
                    {
                        // 有効時と無効時では色が変わるが、まずは半透明にしとく
                        shape.Fill = new LinearGradientBrush(
                            Color.FromArgb(170, 192, 192, 192),
                            Color.FromArgb(170, 64, 64, 64),
                            0.5);
                    }
                    // For a half-size item, the inside radius is raised by the mean of the shape's
                    // outer and inside radius as they stand after construction.
                    if (item.IsHalfSize == true)
                    {
                        var rad = (shape.Radius + shape.InsideRadius) / 2;
                        shape.InsideRadius = shape.InsideRadius + rad;
                    }

                    // item is declared inside the loop, so each handler runs its own item's
                    // command.
                    if (item.IsEnable && item.MouseUpCommand != null)
                    {
                        shape.MouseRightButtonUp += (x, e) =>
                        {
                            item.MouseUpCommand();
                        };
                    }

                    // Segments are added in group order and then item order, so later ones are
                    // drawn above earlier ones.
                    this.CommandCanvas.Children.Add(shape);
                }
            }
        }
    }
}
