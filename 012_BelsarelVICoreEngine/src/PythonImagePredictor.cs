/*
 * Base class for predictors that run inference in an external Python service. Load starts a
 * PythonService with JSON startup parameters, and Predict sends images through it in batches. Each
 * batch passes through the PrepareImages hook, the service's Process call and the ParseOutputs
 * hook. Images made by PrepareImages are disposed after each batch. Load must run before Predict,
 * because Service is created only there, and deserialization rebuilds the Python paths relative to
 * the executing assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Engine.Python;
using Belsarel.VI.Core.Logging;
using System.Runtime.Serialization;
using System.Reflection;

namespace Belsarel.VI.Core.Engine
{
    [DataContract]
    public abstract class PythonImagePredictor : ImagePredictor
    {
        [DataMember(Name = "pythonPath")]
        public string PythonPath { get; set; }

        [DataMember(Name = "servicePluginScriptPath")]
        public string ServicePluginScriptPath { get; private set; }

        [DataMember(Name = "serviceScriptPath")]
        public string ServiceScriptPath { get; private set; }

        [DataMember(Name = "workDirectoryPath")]
        public string WorkDirectoryPath { get; private set; }

        [DataMember(Name = "processTimeout")]
        public int? ProcessTimeout { get; private set; }

        [DataMember(Name = "maxMMFileSize")]
        public int? MaxMMFileSize { get; private set; }

        /// <summary>
        /// Replaced on each Load and disposed with this predictor.
        /// </summary>
        protected PythonService Service { get; private set; }

        protected const string RuntimePythonPath = @"PyEnv\";

        protected const string DefaultPluginsDirPath = @"belsarel\service\plugins\";

        public PythonImagePredictor(ImagePredictorType type, string pythonPath, string servicePluginScriptPath, string serviceScriptPath = null, string workDirectoryPath = null, int? timeout = null, int? maxMMFileSize = null) : base(type)
        {
            this.PythonPath = pythonPath ?? throw new ArgumentNullException(nameof(pythonPath));
            this.ServicePluginScriptPath = servicePluginScriptPath ?? throw new ArgumentNullException(nameof(servicePluginScriptPath));
            this.ServiceScriptPath = serviceScriptPath;
            this.WorkDirectoryPath = workDirectoryPath;
            this.ProcessTimeout = timeout;
            this.MaxMMFileSize = maxMMFileSize;
        }

        /// <summary>
        /// Disposes any earlier service first, so calling Load again restarts it. A non-empty
        /// pythonPath re-roots both scripts under it, keeping only the plugin's file name.
        /// </summary>
        public override void Load(string runtimeLocation, string device = "", string pythonPath = null)
        {
            this.Service?.Dispose();

            if (!string.IsNullOrEmpty(pythonPath))
            {
                LogManager.Logger.Information("python prediction path is given");
                this.PythonPath = pythonPath;
                LogManager.Logger.Information("trying given python prediction path: " + PythonPath);
                this.ServiceScriptPath = Path.Combine(PythonPath, DefaultPluginsDirPath);
                LogManager.Logger.Information("trying python service script path: " + ServiceScriptPath);
                this.ServicePluginScriptPath = Path.Combine(PythonPath, "shared", Path.GetFileName(this.ServicePluginScriptPath));
                LogManager.Logger.Information("trying python plugin script path: " + ServicePluginScriptPath);
            }
            this.Service = new PythonService(this.PythonPath, this.ServicePluginScriptPath, this.ServiceScriptPath, this.WorkDirectoryPath, this.ProcessTimeout, this.MaxMMFileSize);
            this.Service.Startup(this.PrepareInitializeParameters(runtimeLocation, device));
        }

        public override IList<IImagePredictorOutput> Predict(IReadOnlyList<IImage> images)
        {
            if (images == null)
            {
                throw new ArgumentNullException(nameof(images));
            }

            List<IImagePredictorOutput> outputs = new List<IImagePredictorOutput>();
            List<IImage> preprocessImages = new List<IImage>();
            // Images accumulate until BatchSize is reached or the last image is added, so 5 images
            // with BatchSize 2 are sent in batches of 2, 2 and 1. An empty list returns an empty
            // result without calling the service.
            for (int index = 0; index < images.Count; index++)
            {
                List<IImage> target = preprocessImages;
                IImage originImage = images[index];
                target.Add(originImage);
                if (preprocessImages.Count < this.BatchSize && index != images.Count - 1)
                {
                    continue;
                }
                List<IImage> editedImages = null;
                try
                {
                    editedImages = this.PrepareImages(preprocessImages);
                    // A null from PrepareImages means the originals are sent unchanged.
                    List<byte[]> processOutputs = this.Service.Process(editedImages ?? preprocessImages);
                    if (processOutputs == null)
                    {
                        throw new ApplicationException("服务器没有返回数据");
                    }
                    // ParseOutputs receives the originals before the list is cleared for the next
                    // batch.
                    outputs.AddRange(this.ParseOutputs(processOutputs, preprocessImages, editedImages));
                    preprocessImages.Clear();
                }
                finally
                {
                    // The finally block disposes prepared images even when Process or ParseOutputs
                    // throws. The originals in images are never disposed here.
                    if (editedImages != null)
                    {
                        foreach (IImage image in editedImages)
                        {
                            image.Dispose();
                        }
                    }
                }

            }
            return outputs;
        }

        /// <summary>
        /// The default startup payload is empty, and subclasses return their own JSON.
        /// </summary>
        protected virtual string PrepareInitializeParameters(string runtimeLocation, string device = "")
        {
            return "";
        }

        protected abstract List<IImagePredictorOutput> ParseOutputs(IReadOnlyList<byte[]> processOutputs, IReadOnlyList<IImage> originalImages, IReadOnlyList<IImage> preparedImages);

        protected virtual List<IImage> PrepareImages(IReadOnlyList<IImage> images)
        {
            return null;
        }

        /// <summary>
        /// Replaces any stored pythonPath and service script path with PyEnv under the assembly's
        /// folder. The plugin keeps only its stored file name and is moved under shared.
        /// </summary>
        [OnDeserialized]
        protected void OnDeserialized(StreamingContext streamingContext)
        {
            LogManager.Logger.Information("resolving default python paths");
            string workPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            this.PythonPath = Path.Combine(workPath, RuntimePythonPath);
            LogManager.Logger.Information("trying default python prediction path: " + PythonPath);
            this.ServiceScriptPath = Path.Combine(PythonPath, DefaultPluginsDirPath);
            LogManager.Logger.Information("trying default python service script path: " + ServiceScriptPath);
            this.ServicePluginScriptPath = Path.Combine(PythonPath, "shared", Path.GetFileName(this.ServicePluginScriptPath));
            LogManager.Logger.Information("trying python plugin script path: " + ServicePluginScriptPath);
        }

        /// <summary>
        /// Repeated calls do nothing. The service is released only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_Disposed)
            {
                return;
            }

            if (disposing)
            {
                this.Service?.Dispose();
                this.Service = null;
            }

            _Disposed = true;
        }

        bool _Disposed = false;
    }
}
