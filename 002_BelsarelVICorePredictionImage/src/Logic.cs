// ImageProcessingTask imports this namespace; nothing in it is used yet.
namespace Belsarel.VI.Core.Prediction.Image.Logic
{
}
