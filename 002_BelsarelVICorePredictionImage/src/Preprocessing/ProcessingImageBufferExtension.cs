/*
 * Counts references to buffer images in one process-wide table shared by all threads under a
 * single lock. The image is disposed once its count drops to zero, and only if the buffer marks it
 * disposable. Buffers sharing an image share its count, and a decrement on an image never
 * incremented does nothing.
 */
using System;
using System.Collections.Generic;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.Preprocessing
{
  internal static class ProcessingImageBufferExtension
  {
    private static object lockObject = new object();
    private static Dictionary<IImage, int> disposeObjects = new();
    public static void IncrementReference(this ProcessingImageBuffer imageBuffer)
    {
      if (imageBuffer is null) throw new ArgumentNullException(nameof(imageBuffer));
      lock (lockObject)
      {
        // The first call for an image enters it with a count of 1, and later calls add to that
        // count.
        if (disposeObjects.ContainsKey(imageBuffer.Image))
        {
          disposeObjects[imageBuffer.Image]+=1;
          return;
        }
        disposeObjects.Add(imageBuffer.Image, 1);
      }

    }

    public static void DecrementReference(this ProcessingImageBuffer imageBuffer)
    {
      if (imageBuffer is null) throw new ArgumentNullException(nameof(imageBuffer));
      lock (lockObject)
      {
        if (disposeObjects.ContainsKey(imageBuffer.Image))
        {
          disposeObjects[imageBuffer.Image] -= 1;
          // On reaching zero the entry is removed, so a later increment starts again at 1.
          if (disposeObjects[imageBuffer.Image] <= 0)
          {
            disposeObjects.Remove(imageBuffer.Image);
            if(imageBuffer.DisposableImage)
              imageBuffer.Image.Dispose();
          }
        }

      }
    }
  }
}
