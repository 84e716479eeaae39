/*
 * Holds a score map as read-only image bytes plus a scale factor.
 */
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface IScoreMap
{
	IReadOnlyCollection<byte> ImageBytes { get; }

	double Scale { get; }
}
