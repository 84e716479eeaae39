using System.Runtime.CompilerServices;

// The modeling tool's report (016 ReportPrint) wraps chosen task outputs in the internal PredictionResult.
[assembly: InternalsVisibleTo("Belsarel.VI.App.ModelingTool")]
