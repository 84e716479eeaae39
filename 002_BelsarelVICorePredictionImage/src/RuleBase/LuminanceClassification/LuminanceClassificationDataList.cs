/*
 * Runs an ordered list of luminance classification rules over one image and collects their class
 * scores in a shared ClassifierHistogram. CreateInputData wraps the buffer's image and mask
 * together with a fresh histogram. Process resets that histogram's scores and lets each eligible
 * rule add histograms and scores. It falls back to the unknown class when no rule produced a
 * positive total.
 */
using System;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification
{
    [Serializable]
    [DataContract]
    public class LuminanceClassificationDataList : RuleBaseDataList
    {
        /// <summary>
        /// Class name that receives the fallback score; it is removed again at the start of each
        /// run.
        /// </summary>
        private string _UnknownClassName;
        
        [DataMember(Name = "unknownClassName")]
        public string UnknownClassName { get => _UnknownClassName; private set => _UnknownClassName = value; }
        
        public LuminanceClassificationDataList(string unknownClassName)
        {
            _UnknownClassName = unknownClassName;
        }

        public override IRuleBaseOutputData Process(IRuleBaseInputData ruleBaseInputData, int startNumber = Int32.MinValue, int endNumber = Int32.MaxValue)
        {
            // Any other input type yields null rather than an exception.
            if (!(ruleBaseInputData is LuminanceClassificationInputData luminanceClassificationInputData))
            {
                return null;
            }

            IImage image = luminanceClassificationInputData.Image;
            IImage maskImage = luminanceClassificationInputData.MaskImage;
            ClassifierHistogram classifierHistogram = luminanceClassificationInputData.ClassifierHistogram;
            try
            {
                // Must run before the rules: it clears an earlier unknown score and seeds every
                // configured class with 0.0.
                UpdateClassScore(classifierHistogram);

                foreach (var ruleBaseData in RuleBaseDatas)
                {
                    if (!(ruleBaseData is LuminanceClassificationData luminanceClassificationData))
                    {
                        continue;
                    }

                    // Both bounds are inclusive, so with startNumber 2 and endNumber 4 the rules
                    // numbered 2, 3 and 4 run. The default bounds admit every number.
                    if (luminanceClassificationData.Number < startNumber || luminanceClassificationData.Number > endNumber)
                    {
                        continue;
                    }

                    if (luminanceClassificationData.LuminanceClassificationMethod == LuminanceClassificationMethod.None)
                    {
                        continue;
                    }

                    // Rules run in list order on the same histogram, so a later rule reuses any
                    // histogram an earlier one built.
                    luminanceClassificationData.LuminanceClassification.Process(image, classifierHistogram, maskImage);
                }

                // 処理が一つも実行されなかった場合はUnknownに分類。
                if (!IsExistAnyCalcedScore(classifierHistogram))
                {
                    // Example: two rules that were both rejected leave their seeded scores at 0.0.
                    // The sum is then 0, and the unknown class gets 100.0.
                    classifierHistogram.AddClassScore(_UnknownClassName, 100.0);
                }

                // The output carries the same histogram instance the input carried, now holding
                // the scores.
                return new LuminanceClassificationOutputData(luminanceClassificationInputData.Image, classifierHistogram);
            }
            catch(Exception ex)
            {
                LogManager.Logger.Error("Process Error.", ex);
                throw;
            }
        }

        /// <summary>
        /// Each call starts a new, empty ClassifierHistogram; the buffer's mask may be null.
        /// </summary>
        public override IRuleBaseInputData CreateInputData(ProcessingImageBuffer processingImageBuffer)
        {
            if(processingImageBuffer == null)
            {
                throw new ArgumentNullException(nameof(processingImageBuffer));
            }

            return new LuminanceClassificationInputData(
                processingImageBuffer.Image,
                new ClassifierHistogram(),
                processingImageBuffer.MaskImage);
        }

        /// <summary>
        /// Seeds class names from the whole list, including rules outside the number range and
        /// rules whose method is None.
        /// </summary>
        private void UpdateClassScore(ClassifierHistogram classifierHistogram)
        {
            // デフォルトのUnknownスコアを削除
            if(classifierHistogram.ClassNameScoreDictionary.ContainsKey(_UnknownClassName))
            {
                // Without this removal, an unknown score left from an earlier run would make the
                // sum positive and hide that no rule matched.
                classifierHistogram.ClassNameScoreDictionary.Remove(_UnknownClassName);
            }

            // 先に分類スコアを0で標準化し、問い合せ回数で除算しても値が0になるようにする。
            foreach (var ruleBaseData in RuleBaseDatas)
            {
                LuminanceClassificationData luminanceClassificationData = ruleBaseData as LuminanceClassificationData;
                if(luminanceClassificationData == null)
                {
                    continue;
                }

                if (luminanceClassificationData.LuminanceClassification?.ClassName == null)
                {
                    continue;
                }

                classifierHistogram.AddClassScore(luminanceClassificationData.LuminanceClassification.ClassName, 0.0);
            }
        }

        /// <summary>
        /// True only when the scores add up to more than zero; an empty dictionary sums to 0 and
        /// counts as no score.
        /// </summary>
        private bool IsExistAnyCalcedScore(ClassifierHistogram classifierHistogram)
        {
            return classifierHistogram.ClassNameScoreDictionary.Values.Sum() > 0.0;
        }
    }
}
