namespace Belsarel.VI.App.Common
{
    public class AnomalyDetectionAnnotationData : SegmentationAnnotationData
    {
        /// <summary>
        /// Images with a Normal or Detect status are excluded from training. Every other status is
        /// trainable.
        /// </summary>
        public override bool IsTrainable
        {
            get
            {
                switch (this.DetectStatus)
                {
                    case DetectStatus.Normal:
                        return false;

                    case DetectStatus.Detect:
                        return false;

                    default:
                        return true;
                }
            }
        }
    }
}
