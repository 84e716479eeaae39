/*
 * Writes a JSON flag file that tells training to run or stop. Each export method sets the pulse to
 * 1 or 0, then Save creates the target folder and serializes the whole object, image path
 * included, through AtomicJsonSerializer.
 */
using Belsarel.VI.App.Common;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// 学習実行に書き出す json ファイル。
    /// </summary>
    [Serializable]
    [DataContract]
    public class TrainingPulse
    {
        public const string StopPulseFileName = "pulse.json";

        [DataMember(Name = "predict_training_imagefilepath")]
        public string PredictTraingImageFilePath { get; set; }

        /// <summary>
        /// Serialized under the key taining_pulse. It is 1 after ExportStartTraing and 0 after
        /// ExportStopTraing, and defaults to 1.
        /// </summary>
        [DataMember(Name = "taining_pulse")]
        public int StopPulseFilePath { get; set; } = 1;

        public TrainingPulse()
        {
        }

        public void ExportStartTraing(string filePath)
        {
            StopPulseFilePath = 1;
            Save(filePath);
        }

        public void ExportStopTraing(string filePath)
        {
            StopPulseFilePath = 0;
            Save(filePath);
        }

        private void Save(string jsonFilePath)
        {
            var directory = Path.GetDirectoryName(jsonFilePath);
            // CreateDirectory does nothing when the folder already exists, so repeated exports to
            // the same path succeed.
            Directory.CreateDirectory(directory);
            AtomicJsonSerializer.Serialize(this, jsonFilePath);
        }
    }
}
