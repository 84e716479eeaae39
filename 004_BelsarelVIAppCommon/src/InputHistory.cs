/*
 * Keeps recent distinct input strings, newest first, capped at Max; the cap and the list are
 * serialized as "max" and "items".
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common
{
    [DataContract]
    public class InputHistory
    {
        [DataMember(Name = "max")]
        private uint _Max;

        [IgnoreDataMember]
        public uint Max
        {
            get
            {
                return _Max;
            }
            set
            {
                // Shrinking the cap drops the oldest entries, taken from the end of the list.
                while (Items.Count > value)
                    Items.RemoveAt(Items.Count - 1);

                _Max = value;
            }
        }

        public void Register(string value)
        {
            // An existing value is moved to the front instead of duplicated, and a new value past
            // the cap pushes out the oldest. With Max 0, as after the parameterless constructor,
            // nothing is kept.
            if (Items.Contains(value))
                while (!Items.Remove(value)) ;

            Items.Insert(0, value);

            if (Items.Count > Max)
                Items.RemoveAt(Items.Count - 1);
        }

        [DataMember(Name = "items")]
        public ObservableCollection<string> Items { get; private set; } = new ObservableCollection<string>();

        public InputHistory() : base()
        { }

        public InputHistory(uint max) : this()
        {
            Max = max;
        }
    }
}
