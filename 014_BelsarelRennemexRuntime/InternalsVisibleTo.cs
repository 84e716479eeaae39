using System.Runtime.CompilerServices;

// The web predictor server stand-in answers with the internal result converter and inspectors.
[assembly: InternalsVisibleTo("WebPredictorServer")]
[assembly: InternalsVisibleTo("Runtime.Tests")]
