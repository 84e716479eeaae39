/*
 * Defines the abstract base for image processing tasks, which form a tree through Children and
 * each hold optional mask and crop processors plus an inspector. The constructor swaps a
 * fixed-type mask processor for one that loads a mask image file, and Initialize resolves that
 * file against the runtime file's folder. Subclasses supply Process, Warmup and the disposing
 * logic that the public Dispose calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Belsarel.VI.Core.Prediction.Image.Logic;
using Belsarel.VI.Core.Prediction.Image.Output;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;

namespace Belsarel.VI.Core.Prediction.Image
{
    [Serializable]
    [DataContract()]
    [KnownType(typeof(PredictTask))]
    [KnownType(typeof(RuleBaseTask))]
    public abstract class ImageProcessingTask : IImageProcessingTask, IDisposable
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [IgnoreDataMember]
        public IList<ImageProcessingTask> Children
        {
            get { return _Children; }
            // Stores a fresh list copy of the assigned sequence; assigning null leaves the task
            // with no child list at all.
            private set { _Children = (value != null)? value.ToList() : null; }
        }

        [DataMember(Name = "maskProcessor")]
        public IMaskProcessor MaskProcessor { get; set; }

        [DataMember(Name = "cropProcessor")]
        public ICropProcessor CropProcessor { get; set; }

        [DataMember(Name = "inspector")]
        public ITaskInspector Inspector { get; set; }

        [DataMember(Name = "fixedMaskImageFileName")]
        public string FixedMaskImageFileName { get; set; }

        [IgnoreDataMember]
        public const string FixedMaskImageFileNameSuffix = "FixedMask.png";

        /// <summary>
        /// This private list, not the Children property, is serialized under "children"; it starts
        /// empty.
        /// </summary>
        [DataMember(Name = "children")]
        private List<ImageProcessingTask> _Children = new List<ImageProcessingTask>();

        protected ImageProcessingTask(IMaskProcessor maskProcessor, 
                                      ICropProcessor cropProcessor, 
                                      string fixedMaskImageFilePath,
                                      string name)
        {
            MaskProcessor = maskProcessor;
            CropProcessor = cropProcessor;
            FixedMaskImageFileName = fixedMaskImageFilePath;
            Name = name;

            // For a fixed mask type, the given processor is replaced by a MaskFixedProcessor built
            // on FixedMaskImageFileName, and only its class name and mask color carry over.
            if (MaskProcessor?.MaskType == MaskType.Fixed)
            {
                MaskProcessor = new MaskFixedProcessor(FixedMaskImageFileName)
                    {
                        ClassName = maskProcessor.ClassName,
                        MaskColor = maskProcessor.MaskColor
                    };
            }
        }

        public abstract IList<ProcessingImageBuffer> Process(
            IImage originalImage, 
            IReadOnlyList<ProcessingImageBuffer> imageBuffers, 
            IList<ITaskOutput> taskOutputs,
            List<ProcessingImageBuffer> preprocessingImageBuffers = null);

        public virtual void Initialize(string runtimeFilePath, string device = "", string pythonPath = null)
        {
            MaskFixedProcessor maskFixedProcessor = MaskProcessor as MaskFixedProcessor;
            // Only fixed mask processors need a file path; any other processor, or none, leaves
            // nothing to resolve.
            if(maskFixedProcessor == null){ return; }

            // Joins the stored file name to the runtime file's folder; a null name sets the path
            // to null.
            maskFixedProcessor.MaskFixedImagePath = FixedMaskImageFileName != null 
                ? Path.Combine(Path.GetDirectoryName(runtimeFilePath) ?? string.Empty, FixedMaskImageFileName) 
                : null;
        }

        public abstract void Warmup(int imageChannelNum);

        protected abstract void Dispose(bool disposing);
        
        public void Dispose()
        {
            // Runs the subclass cleanup first, then suppresses finalization because cleanup has
            // already run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }       
    }
}
