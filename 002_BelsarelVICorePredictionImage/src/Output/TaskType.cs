/*
 * Lists the kinds of task an output can report. It is marked serializable, so values stored by
 * number depend on member order.
 */
using System;

namespace Belsarel.VI.Core.Prediction.Image.Output;

[Serializable]
public enum TaskType
{
	Segmentation,
	Detection,
	Classification,
	AnomalyDetection,
	TextDetection,
	ImageProcessing,
	ScoreMapProcessing,
	ShapeExtraction,
	Alignment,
	Script,
	LuminanceClassification,
	FixedScript
}
