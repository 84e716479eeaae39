/*
 * Records which training information produced a set of predictions, on which machine and by which
 * user, and reads or writes that record as JSON. The constructor stamps the local time, machine
 * name and user name, and requires both the training information and the image list. Only members
 * with DataMember attributes belong to the JSON contract; DatasetImages and the two derived
 * properties are outside it.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.App.Common
{
    [DataContract()]
    [System.Serializable()]
    public class PredictionInformation
    {
        [DataMember(Name = "processed_time")]
        public System.DateTime PredictedTime { get; set; }

        [DataMember(Name = "predicted_computer_name")]
        public string ComputerName { get; set; }

        [DataMember(Name = "predicted_user_name")]
        public string UserName { get; set; }

        [DataMember(Name = "predicted_information")]
        public TrainingInformation TrainingInformation { get; set; }

        [DataMember(Name = "predicted_deviceName")]
        public string TrainingDeviceName { get; set; }

        public IReadOnlyList<IDatasetImage> DatasetImages { get; private set; }

        /// <summary>
        /// The null check covers instances not built through the constructor.
        /// </summary>
        public bool HasDatasetImages => DatasetImages != null && DatasetImages.Count != 0;

        public TaskData TaskData => TrainingInformation?.TaskData;



        public PredictionInformation(TrainingInformation trainingInformation, IReadOnlyList<IDatasetImage> datasetImages)
        {
            PredictedTime = System.DateTime.Now;
            TrainingInformation = trainingInformation ?? throw new System.ArgumentNullException(nameof(trainingInformation));
            ComputerName = System.Environment.MachineName;
            UserName = System.Environment.UserName;
            DatasetImages = datasetImages ?? throw new System.ArgumentNullException(nameof(datasetImages));
        }



        public void SaveJson(string filePath)
        {
            // Creates the target directory first. filePath must include a directory part, because
            // an empty directory name makes CreateDirectory throw.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            AtomicJsonSerializer.Serialize(this, filePath);
        }

        /// <summary>
        /// Returns null instead of throwing when the file does not exist.
        /// </summary>
        public static PredictionInformation LoadJson(string filePath)
        {
            PredictionInformation result = null;

            if (File.Exists(filePath))
            {
                result = JsonSerializer.Deserialize<PredictionInformation>(filePath);
            }

            return result;
        }
    }
}
