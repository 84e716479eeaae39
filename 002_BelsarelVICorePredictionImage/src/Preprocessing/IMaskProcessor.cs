/*
 * Declares a disposable mask step for one class, with a mask type and a settable color, that maps
 * one buffer to one buffer.
 */
using System;
using Belsarel.VI.Core.Data;
namespace Belsarel.VI.Core.Prediction.Image.Preprocessing;

public interface IMaskProcessor : System.IDisposable
{
	MaskType MaskType { get; }

	string ClassName { get; }

	MaskColor MaskColor { get; set; }

	ProcessingImageBuffer Process(ProcessingImageBuffer imageBuffer);
}
