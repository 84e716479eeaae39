using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase
{
    /// <summary>
    /// One entry of a rule step list, holding its type and its position number. The serialized keys
    /// are "ruleBaseType" and "number". Changing them breaks loading stored lists.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RuleBaseData : IRuleBaseData
    {
        private RuleBaseType _RuleBaseType;

        private int _Number;

        [DataMember(Name = "ruleBaseType")]
        public RuleBaseType RuleBaseType
        {
            get { return _RuleBaseType; }
            set { _RuleBaseType = value; }
        }

        [DataMember(Name = "number")]
        public int Number
        {
            get { return _Number; }
            set { _Number = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuleBaseData"/> class.
        /// </summary>
        /// <param name="ruleBaseType">Type of the rule base.</param>
        public RuleBaseData(RuleBaseType ruleBaseType)
        {
            _RuleBaseType = ruleBaseType;
            // The value -1 marks an entry not yet placed in a list. Add and Insert overwrite it.
            _Number = -1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuleBaseData"/> class.
        /// </summary>
        /// <param name="ruleBaseType">Type of the rule base.</param>
        /// <param name="number">The number.</param>
        public RuleBaseData(RuleBaseType ruleBaseType, int number)
        {
            _RuleBaseType = ruleBaseType;
            _Number = number;
        }
    }
}
