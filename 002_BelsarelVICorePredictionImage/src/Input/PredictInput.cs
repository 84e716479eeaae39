/*
 * Carries image input height and width, plus a format only subclasses can set.
 */
namespace Belsarel.VI.Core.Prediction.Image.Input
{
    public class PredictInput : IPredictInput
    {
        public PredictInputFormat Format { get; protected set; }

        public int Height { get; set; }

        public int Width { get; set; }
    }
}
