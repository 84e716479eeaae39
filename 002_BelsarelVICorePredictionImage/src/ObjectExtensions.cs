using System;

namespace Belsarel.VI.Core.Prediction.Image
{
    internal static class ObjectExtensions
    {
        /// <summary>
        /// Runs the action on the value when it is not null.
        /// </summary>
        public static void AsIfNotNull<T>(this T value, Action<T> action) where T : class
        {
            if (value != null)
            {
                action(value);
            }
        }
    }
}
