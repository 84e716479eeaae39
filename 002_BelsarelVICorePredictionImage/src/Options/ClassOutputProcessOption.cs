/*
 * Serializable per-class output option that exposes a class name through
 * IClassOutputProcessOption.
 */
using System;


namespace Belsarel.VI.Core.Prediction.Image.Options
{
    [Serializable]
    public class ClassOutputProcessOption : IClassOutputProcessOption
    {
        public string ClassName { get;}

        public ClassOutputProcessOption()
        {
            
        }
    }
}
