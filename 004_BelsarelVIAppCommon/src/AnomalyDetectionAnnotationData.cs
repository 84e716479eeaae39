namespace Belsarel.VI.App.Common
{
    public class AnomalyDetectionAnnotationData : SegmentationAnnotationData
    {
        /// <summary>
        /// Normal images are trainable, Detect ones only with a marked region, NotDetect ones not:
        /// the rule bulk apply and training take (DatasetImageAdapter.Trainable).
        /// </summary>
        public override bool IsTrainable
        {
            get
            {
                switch (this.DetectStatus)
                {
                    case DetectStatus.Normal:
                        return true;

                    case DetectStatus.Detect:
                        return HasAnnotationImageRegion;

                    default:
                        return false;
                }
            }
        }
    }
}
