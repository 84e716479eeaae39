namespace Belsarel.VI.Core.Prediction.Image.RuleBase.Alignment;

/// <summary>
/// Input is value 0 and the default; FeatureMatchingORB is 3.
/// </summary>
public enum AlignmentMethod
{
	Input,
	TemplateMatching,
	FeatureMatchingAKAZE,
	FeatureMatchingORB,
	None = Input,
	// Methods the components (015) name in their method texts; no processing here stands for them.
	VariableMagnification = 100,
	CircleDetection = 101,
	MultipleValueMatching = 102,
}
