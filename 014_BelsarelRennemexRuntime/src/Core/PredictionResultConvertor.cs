/*
 * Converts between IPredictionResult and JSON, either as a file or as a string. It serializes the
 * IPredictOutput kept inside a PredictionResult, and it rebuilds a PredictionResult from a
 * deserialized PredictOutput. Null or wrong-typed arguments on the serialize side throw. Any
 * failure inside the JSON step is caught, written to Debug and the log, and turned into no effect
 * or a null return.
 */
using System;
using System.Diagnostics;
using System.IO;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Output;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal static class PredictionResultConvertor
    {
        public static void SerializeToFile(IPredictionResult predictionResult, string savePath)
        {
            if (predictionResult == null) throw new ArgumentNullException(nameof(predictionResult));

            if (savePath == null) throw new ArgumentNullException(nameof(savePath));

            // 型の確認
            PredictionResult predictionResultExpander = predictionResult as PredictionResult;
            // Any other IPredictionResult implementation is rejected with
            // ArrayTypeMismatchException, because only PredictionResult holds the PredictOutput
            // that gets written.
            if (predictionResultExpander == null)
                throw new ArrayTypeMismatchException(nameof(predictionResult));
            // Serialization errors are logged and swallowed, so the caller gets no signal that the
            // file was not written.
            try
            {
                // 結果シリアライズ
                JsonSerializer.Serialize(predictionResultExpander.PredictOutput, savePath);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.StackTrace);
                LogManager.Logger.Error("結果シリアライズ失敗。", ex);
            }
        }

        public static string SerializeToJsonString(IPredictionResult predictionResult)
        {
            if (predictionResult == null) throw new ArgumentNullException(nameof(predictionResult));

            // 型の確認
            PredictionResult predictionResultExpander = predictionResult as PredictionResult;
            if (predictionResultExpander == null) throw new ArrayTypeMismatchException(nameof(predictionResult));
            try
            {
                // 結果シリアライズ
                return JsonSerializer.ToJsonString(predictionResultExpander.PredictOutput);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.StackTrace);
                LogManager.Logger.Error("結果シリアライズ失敗。", ex);
            }

            // This is reached only after a caught serialization error, so callers must treat null
            // as failure.
            return null;
        }
        #region メソッド: デシリアライズ

        public static IPredictionResult DeserializeFromFile(string savePath)
        {
            // A missing file, or a null path (for which File.Exists returns false), yields null
            // without logging anything.
            if (File.Exists(savePath))
            {
                try
                {
                    PredictOutput predictOutput = JsonSerializer.Deserialize<PredictOutput>(savePath);
                    // Rebuilding through the constructor re-creates every task result from the
                    // deserialized task outputs.
                    return new PredictionResult(predictOutput);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.StackTrace);
                    LogManager.Logger.Error("結果デシリアライズ失敗。", ex);
                }
            }
            return null;
        }

        public static IPredictionResult DeserializeFromJsonString(string jsonString)
        {
            // Null or empty input returns null without attempting to parse.
            if (!string.IsNullOrEmpty(jsonString))
            {
                try
                {
                    PredictOutput predictOutput = JsonSerializer.FromJsonString<PredictOutput>(jsonString);
                    return new PredictionResult(predictOutput);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.StackTrace);
                    LogManager.Logger.Error("結果デシリアライズ失敗。", ex);
                }
            }
            return null;
        }

        #endregion
    }
}
