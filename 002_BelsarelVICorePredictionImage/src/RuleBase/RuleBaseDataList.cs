/*
 * Keeps an ordered list of rule-base steps in which each item's Number should equal its index,
 * from 0 to Count - 1. Add, Insert and Remove renumber the affected items, re-sort by Number and
 * then verify the sequence with CheckNumber. A broken sequence is only logged as an error, not
 * thrown. Subclasses supply the execution through Process and CreateInputData.
 */
using System;
using Belsarel.VI.Core.Logging;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Belsarel.VI.Core.Prediction.Image.RuleBase.Alignment;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase
{
    /// <summary>
    /// The KnownType entries let the data contract serializer restore the concrete step types held
    /// behind IRuleBaseData; a new step type stored in this list needs its own entry.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(RuleBaseData))]
    [KnownType(typeof(ImageProcessingData))]
    [KnownType(typeof(ScoreMapProcessingData))]
    [KnownType(typeof(ShapeExtractionData))]
    [KnownType(typeof(AlignmentData))]
    [KnownType(typeof(LuminanceClassificationData))]
    public abstract class RuleBaseDataList : IRuleBaseDataList
    {
        private List<IRuleBaseData> _RuleBaseDatas;

        [DataMember(Name = "ruleBaseDatas")]
        public List<IRuleBaseData> RuleBaseDatas
        {
            get { return _RuleBaseDatas; }
            // Assigning replaces the whole list as given, with no renumbering and no CheckNumber
            // call.
            set { _RuleBaseDatas = value; }
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        [IgnoreDataMember]
        public int Count
        {
            get { return _RuleBaseDatas.Count; }
        }

        /// <summary>
        /// The data contract serializer does not run constructors, so a deserialized instance gets
        /// its list only from the "ruleBaseDatas" value.
        /// </summary>
        protected RuleBaseDataList()
        {
            _RuleBaseDatas = new List<IRuleBaseData>();
        }

        /// <summary>
        /// Processes the specified task parameter.
        /// </summary>
        /// <param name="ruleBaseInputData">The rule base input data.</param>
        /// <param name="startNumber">The start number.</param>
        /// <param name="endNumber">The end number.</param>
        public abstract IRuleBaseOutputData Process(IRuleBaseInputData ruleBaseInputData, int startNumber = int.MinValue, int endNumber = int.MaxValue);

        /// <summary>
        /// Creates the input data.
        /// </summary>
        /// <param name="processingImageBuffer">The processing image buffer.</param>
        public abstract IRuleBaseInputData CreateInputData(ProcessingImageBuffer processingImageBuffer);

        /// <param name="addRuleBaseData">The add basic data.</param>
        public void Add(IRuleBaseData addRuleBaseData)
        {
            if (addRuleBaseData == null)
                throw new ArgumentNullException();

            // Numbering by the current Count appends at the end: with items 0, 1, 2 the new one
            // gets 3. Adding an instance that is already present renumbers it and lists it twice,
            // and CheckNumber then reports the sequence as wrong.
            addRuleBaseData.Number = Count;

            RuleBaseDatas.Add(addRuleBaseData);

            Sort();

            if (!CheckNumber())
                LogManager.Logger.Error($@"Number of ruleBaseData is wrong.");
        }

        /// <param name="insertRuleBaseData">The insert basic data.</param>
        /// <param name="parentRuleBaseData">The parent basic data.</param>
        public void Insert(IRuleBaseData insertRuleBaseData, IRuleBaseData parentRuleBaseData)
        {
            if (insertRuleBaseData == null)
                throw new ArgumentNullException();

            if (parentRuleBaseData == null)
                throw new ArgumentNullException();

            // The new item takes the slot right after the parent, and every later item moves up
            // one: with 0, 1, 2 and a parent numbered 1, the new item becomes 2 and the old 2
            // becomes 3. The parent is not checked for membership; a parent numbered -1, as
            // RuleBaseData's one-argument constructor leaves it, puts the new item at 0.
            var insertNumber = parentRuleBaseData.Number;

            insertRuleBaseData.Number = insertNumber + 1;

            foreach (var imagingData in _RuleBaseDatas.Where(imagingData => imagingData.Number > insertNumber)) { ++imagingData.Number; }

            RuleBaseDatas.Add(insertRuleBaseData);

            Sort();

            if (!CheckNumber())
                LogManager.Logger.Error($@"Number of ruleBaseData is wrong.");
        }

        /// <param name="removeRuleBaseData">The remove basic data.</param>
        public void Remove(IRuleBaseData removeRuleBaseData)
        {
            if (removeRuleBaseData == null)
                throw new ArgumentNullException();

            var position = removeRuleBaseData.Number;

            // The position is read first, but a missing item throws here before anything is
            // changed.
            if (!_RuleBaseDatas.Contains(removeRuleBaseData))
                throw new Exception();

            _RuleBaseDatas.Remove(removeRuleBaseData);

            // Closes the gap: removing number 1 from 0, 1, 2, 3 shifts 2 and 3 down to 1 and 2.
            foreach (var ruleBaseData in _RuleBaseDatas.Where(ruleBaseData => ruleBaseData.Number > position)) { --ruleBaseData.Number; }

            Sort();

            if (!CheckNumber())
                LogManager.Logger.Error($@"Number of ruleBaseData is wrong.");
        }

        public void Clear()
        {
            _RuleBaseDatas.Clear();
        }

        public void Sort()
        {
            // Orders by Number ascending; List.Sort is not stable, so items with equal Numbers may
            // come out in any order.
            _RuleBaseDatas.Sort((a, b) => a.Number - b.Number);
        }

        public bool CheckNumber()
        {
            var checkNumber = 0;

            // The counter advances once per visited item and All stops at the first mismatch, so
            // 0, 1, 3 fails on the third item. An empty list passes.
            return _RuleBaseDatas.All(ruleBaseData => ruleBaseData.Number == checkNumber++);
        }
    }
}
