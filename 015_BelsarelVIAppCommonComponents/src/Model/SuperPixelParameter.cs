/*
 * A serializable settings object holding a region size, a ruler, an iteration count, a minimum
 * element size and an IsAuto flag. Each of the four numeric setters raises
 * SuperPixelParameterUpdated only when the value actually changes, so listeners are not triggered
 * by repeated assignment of the same value. Changing IsAuto raises nothing.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Common.Components.Model
{
    [DataContract]
    public class SuperPixelParameter
    {
        /// <summary>
        /// Carries no detail of which value changed, so handlers must read the properties again.
        /// </summary>
        public event EventHandler SuperPixelParameterUpdated;

        private bool _IsAuto;

        /// <summary>
        /// Unlike the other values, changing this raises no update event.
        /// </summary>
        [DataMember(Name = "isAuto")]
        public bool IsAuto
        {
            get => _IsAuto;
            set => _IsAuto = value;
        }

        private int _RegionSize;

        [DataMember(Name = "regionSize")]
        public int RegionSize
        {
            get => _RegionSize;
            set
            {
                if (_RegionSize.Equals(value))
                {
                    return;
                }

                _RegionSize = value;
                SuperPixelParameterUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        private float _Ruler;

        [DataMember(Name = "ruler")]
        public float Ruler
        {
            get => _Ruler;
            set
            {
                // Compares floats exactly, so any difference, however small, counts as a change
                // and raises the event.
                if (_Ruler.Equals(value))
                {
                    return;
                }

                _Ruler = value;
                SuperPixelParameterUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        private int _NumIterations;

        [DataMember(Name = "numIterations")]
        public int NumIterations
        {
            get => _NumIterations;
            set
            {
                if (_NumIterations.Equals(value))
                {
                    return;
                }

                _NumIterations = value;
                SuperPixelParameterUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        private int _MinElementSize;

        [DataMember(Name = "minElementSize")]
        public int MinElementSize
        {
            get => _MinElementSize;
            set
            {
                if (_MinElementSize.Equals(value))
                {
                    return;
                }

                _MinElementSize = value;
                SuperPixelParameterUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The assignments go through the setters, but no handler can be attached yet, so
        /// construction raises no event that anyone observes.
        /// </summary>
        public SuperPixelParameter()
        {
            IsAuto = false;
            RegionSize = 20;
            Ruler = 10;
            NumIterations = 5;
            MinElementSize = 20;
        }

        /// <summary>
        /// Values are stored as given, with no range checks.
        /// </summary>
        public SuperPixelParameter(bool isAuto, int regionSize, float ruler, int numIterations, int minElementSize)
        {
            IsAuto = isAuto;
            RegionSize = regionSize;
            Ruler = ruler;
            NumIterations = numIterations;
            MinElementSize = minElementSize;
        }
    }
}
