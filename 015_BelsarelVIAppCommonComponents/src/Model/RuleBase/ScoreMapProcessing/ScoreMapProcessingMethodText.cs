/*
 * Maps each score map processing method to its display name. The constructor reads every name from
 * resources once through a ResourceDictionaryReader and stores them in a dictionary keyed by
 * method, and GetTaskTypeName then looks the name up for a given method. The table has thirty
 * entries; the first eighteen take their keys from ebh and the remaining twelve use literal keys
 * of the form ScoreMapProcessingMethodText_ followed by the method name.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;
using System.Collections.Generic;
using static pf;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
	public class ScoreMapProcessingMethodText
	{
		/// <summary>
		/// All lookups happen here, so building an instance costs thirty resource reads;
		/// ScoreMapProcessingMethodSelector builds a new one per selector.
		/// </summary>
		public ScoreMapProcessingMethodText()
		{
			// The reader is constructed with null; what that argument selects is decided inside
			// ResourceDictionaryReader.
			ResourceDictionaryReader resourceDictionaryReader = new ResourceDictionaryReader(null);
			// The collection initializer calls Add for each pair, so listing the same method twice
			// would throw ArgumentException at construction. The strings are fixed when the
			// instance is built, so a resource change after that is not seen by this instance.
			this._methodNames = new Dictionary<Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod, string>
			{
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Normalize,
					resourceDictionaryReader.GetValue<string>(ebh(52983))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Threshold,
					resourceDictionaryReader.GetValue<string>(ebh(52965))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Blur,
					resourceDictionaryReader.GetValue<string>(ebh(53000))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Erode,
					resourceDictionaryReader.GetValue<string>(ebh(53049))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Dilate,
					resourceDictionaryReader.GetValue<string>(ebh(53032))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Sobel,
					resourceDictionaryReader.GetValue<string>(ebh(53084))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Scharr,
					resourceDictionaryReader.GetValue<string>(ebh(53068))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Laplacian,
					resourceDictionaryReader.GetValue<string>(ebh(53104))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.MorphologyEx,
					resourceDictionaryReader.GetValue<string>(ebh(53094))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.CannyEdgeDetection,
					resourceDictionaryReader.GetValue<string>(ebh(53149))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Binarization,
					resourceDictionaryReader.GetValue<string>(ebh(53131))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Negaposi,
					resourceDictionaryReader.GetValue<string>(ebh(53127))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Adaptive4,
					resourceDictionaryReader.GetValue<string>(ebh(53171))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Adaptive8,
					resourceDictionaryReader.GetValue<string>(ebh(53152))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.WaterShed,
					resourceDictionaryReader.GetValue<string>(ebh(53193))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.AdaptiveThreshold,
					resourceDictionaryReader.GetValue<string>(ebh(53243))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Hatch,
					resourceDictionaryReader.GetValue<string>(ebh(53232))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.K_Means,
					resourceDictionaryReader.GetValue<string>(ebh(53225))
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Input,
					resourceDictionaryReader.GetValue<string>("ScoreMapProcessingMethodText_Input")
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Gaussian,
					resourceDictionaryReader.GetValue<string>("ScoreMapProcessingMethodText_Gaussian")
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Median,
					resourceDictionaryReader.GetValue<string>("ScoreMapProcessingMethodText_Median")
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Mean,
					resourceDictionaryReader.GetValue<string>("ScoreMapProcessingMethodText_Mean")
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Bilateral,
					resourceDictionaryReader.GetValue<string>("ScoreMapProcessingMethodText_Bilateral")
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Prewitt,
					resourceDictionaryReader.GetValue<string>("ScoreMapProcessingMethodText_Prewitt")
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Opening,
					resourceDictionaryReader.GetValue<string>("ScoreMapProcessingMethodText_Opening")
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Closing,
					resourceDictionaryReader.GetValue<string>("ScoreMapProcessingMethodText_Closing")
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.BinarizationAdaptive,
					resourceDictionaryReader.GetValue<string>("ScoreMapProcessingMethodText_BinarizationAdaptive")
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Blob,
					resourceDictionaryReader.GetValue<string>("ScoreMapProcessingMethodText_Blob")
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Fill,
					resourceDictionaryReader.GetValue<string>("ScoreMapProcessingMethodText_Fill")
				},
				{
					Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Resize,
					resourceDictionaryReader.GetValue<string>("ScoreMapProcessingMethodText_Resize")
				}
			};
		}

		/// <summary>
		/// The name keeps the word TaskType although the key is a score map processing method.
		/// </summary>
		public string GetTaskTypeName(Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod scoreMapProcessingMethod)
		{
			// The Dictionary indexer throws KeyNotFoundException for any method that has no entry
			// in the table.
			return this._methodNames[scoreMapProcessingMethod];
		}

		/// <summary>
		/// Readonly: the reference is fixed after the constructor, and nothing in this class adds
		/// to or removes from the dictionary afterwards.
		/// </summary>
		private readonly Dictionary<Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod, string> _methodNames;
	}
}
