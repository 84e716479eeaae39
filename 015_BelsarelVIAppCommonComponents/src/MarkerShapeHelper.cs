/*
 * Converts the component's own MarkerShape enum into ScottPlot's MarkerShape, so callers can use
 * the component enum and convert only when handing a marker to ScottPlot. Each named member maps
 * to the ScottPlot value of the same name in lower camel case.
 */
using Belsarel.VI.App.Common.Components;
using ScottPlot;

namespace Belsarel.VI.App.Common.Components
{
    internal static class MarkerShapeHelper
    {
        /// <summary>
        /// Because this is an extension method, it is called as shape.Normalize() on a component
        /// MarkerShape value.
        /// </summary>
        public static ScottPlot.MarkerShape Normalize(this Components.MarkerShape shape)
        {
            switch (shape)
            {
                case Components.MarkerShape.None:
                    return ScottPlot.MarkerShape.none;
                case Components.MarkerShape.Asterisk:
                    return ScottPlot.MarkerShape.asterisk;
                case Components.MarkerShape.Cross:
                    return ScottPlot.MarkerShape.cross;
                case Components.MarkerShape.Eks:
                    return ScottPlot.MarkerShape.eks;
                case Components.MarkerShape.FilledCircle:
                    return ScottPlot.MarkerShape.filledCircle;
                case Components.MarkerShape.FilledDiamond:
                    return ScottPlot.MarkerShape.filledDiamond;
                case Components.MarkerShape.FilledSquare:
                    return ScottPlot.MarkerShape.filledSquare;
                case Components.MarkerShape.HashTag:
                    return ScottPlot.MarkerShape.hashTag;
                case Components.MarkerShape.OpenCircle:
                    return ScottPlot.MarkerShape.openCircle;
                case Components.MarkerShape.OpenDiamond:
                    return ScottPlot.MarkerShape.openDiamond;
                case Components.MarkerShape.OpenSquare:
                    return ScottPlot.MarkerShape.openSquare;
                case Components.MarkerShape.TriUp:
                    return ScottPlot.MarkerShape.triUp;
                case Components.MarkerShape.TriDown:
                    return ScottPlot.MarkerShape.triDown;
                case Components.MarkerShape.VerticalBar:
                    return ScottPlot.MarkerShape.verticalBar;
                // Any value with no case here, such as an integer cast to the enum, maps to none,
                // so it draws no marker and does not throw.
                default:
                    return ScottPlot.MarkerShape.none;
            }
        }
    }
}
