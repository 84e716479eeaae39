/*
 * Names the six 60-degree hue sectors and maps a sector index from Hsv.ToRgb to the matching
 * member.
 */
using System;

namespace Belsarel.VI.App.Common.Components.Model.Picker
{
    public enum HsvSpaceType
    {
        Red,
        Yellow,
        Green,
        Cyan,
        Blue,
        Purple
    }

    public static class HsvSpaceTypeExtend
    {
        /// <summary>
        /// Only indices 0 through 5 are accepted; any other value, including 6 from a hue of 360,
        /// throws ArgumentOutOfRangeException rather than wrapping.
        /// </summary>
        public static HsvSpaceType Create(short hue)
        {
            switch (hue)
            {
                case 0:
                    return HsvSpaceType.Red;

                case 1:
                    return HsvSpaceType.Yellow;

                case 2:
                    return HsvSpaceType.Green;

                case 3:
                    return HsvSpaceType.Cyan;

                case 4:
                    return HsvSpaceType.Blue;

                case 5:
                    return HsvSpaceType.Purple;

                default:
                    throw new ArgumentOutOfRangeException(nameof(hue));
            }
        }
    }
}
