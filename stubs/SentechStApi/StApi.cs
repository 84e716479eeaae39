// Stand-in for Sentech.StApiDotNET (OMRON SENTECH StApi .NET): a plain stand-in that enumerates
// one camera and, while acquiring, hands out frames made from its features (Width, Height,
// PixelFormat Mono8/BayerRG8/RGB8/BGR8) with a pattern that moves every frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sentech.GenApiDotNET;

namespace Sentech.StApiDotNET
{
    /// <summary>
    /// Imitates a single camera without hardware: frames come from a timer that builds them from
    /// the feature dictionary, rather than from a device.
    /// </summary>
    public delegate void CallbackEventHandler(IStCallbackParamBase callbackParam, object[] userParams);

    public enum eStCallbackType { StCallbackType_GenTLEvent_NewBuffer, StCallbackType_GenTLEvent_Error }

    public enum eStPixelFormatNamingConvention { PFNC_Mono8, PFNC_RGB8_Packed }

    public class CStApiAutoInit : IDisposable
    {
        /// <summary>
        /// Does nothing in this stub. The real CStApiAutoInit releases the library when it is
        /// disposed.
        /// </summary>
        public void Dispose() { }
    }

    public interface IStDeviceInfo { string DisplayName { get; } }

    public interface IStPort { INodeMap GetINodeMap(); }

    public interface IStImage { byte[] GetByteArray(); }

    public interface IStStreamBufferInfo { bool IsImagePresent { get; } }

    public interface IStCallbackParamBase { eStCallbackType CallbackType { get; } }

    public interface IStCallbackParamGenTLEventNewBuffer : IStCallbackParamBase { CStDataStream GetIStDataStream(); }

    internal class NodeMap : INodeMap, IStPort, IStDeviceInfo
    {
        public IDictionary<string, string> Features { get; } = new Dictionary<string, string>
        {
            { "Width", "640" }, { "Height", "480" }, { "PixelFormat", "BayerRG8" },
        };

        public string DisplayName => "STC-MCS500U3V(stand-in)";

        public INodeMap GetINodeMap() => this;
    }

    internal class StImage : IStImage, IStStreamBufferInfo
    {
        internal byte[] Data;
        internal int Width, Height;
        internal string PixelFormat;

        public byte[] GetByteArray() => Data;

        public bool IsImagePresent => Data != null;
    }

    /// <summary>Enumerates the one camera: the first call opens it, the next throws.</summary>
    public class CStSystem : IDisposable
    {
        internal static readonly NodeMap Camera = new NodeMap();
        private bool _opened;

        public CStDevice CreateFirstStDevice()
        {
            if (_opened) throw new InvalidOperationException("No more devices.");
            _opened = true;
            return new CStDevice();
        }

        public void Dispose() { }
    }

    public class CStDevice : IDisposable
    {
        private CStDataStream _stream;

        public IStDeviceInfo GetIStDeviceInfo() => CStSystem.Camera;

        public IStPort GetRemoteIStPort() => CStSystem.Camera;

        public CStDataStream CreateStDataStream() => _stream = new CStDataStream();

        public void AcquisitionStart() => _stream?.Send(true);

        public void AcquisitionStop() => _stream?.Send(false);

        public void Dispose() => _stream?.Dispose();
    }

    /// <summary>While the host and the camera both acquire, a new buffer arrives every 30 ms.</summary>
    public class CStDataStream : IDisposable
    {
        private CallbackEventHandler _callback;
        private bool _hostAcquiring, _cameraSending;
        private Timer _timer;
        private int _frame;
        private StImage _latest;

        /// <summary>
        /// Stored but with no effect in this stub: there is no buffer queue, only the latest frame.
        /// </summary>
        public uint StreamBufferCount { get; set; }

        public void RegisterCallbackMethod(CallbackEventHandler callback) => _callback = callback;

        public void StartAcquisition() => _hostAcquiring = true;

        public void StopAcquisition() { _hostAcquiring = false; Send(false); }

        internal void Send(bool on)
        {
            _cameraSending = on && _hostAcquiring;
            _timer?.Dispose();
            _timer = _cameraSending ? new Timer(_ => OnFrame(), null, 0, 30) : null;
        }

        private void OnFrame()
        {
            if (!_cameraSending) return;
            var features = CStSystem.Camera.Features;
            var width = int.Parse(features["Width"]);
            var height = int.Parse(features["Height"]);
            var format = features["PixelFormat"];
            var channels = format == "RGB8" || format == "BGR8" ? 3 : 1;
            var data = new byte[width * height * channels];
            var f = _frame++;
            for (var i = 0; i < data.Length; i++)
            {
                var pixel = i / channels;
                data[i] = (byte)(pixel % width + pixel / width + 8 * f + 85 * (i % channels));
            }
            _latest = new StImage { Data = data, Width = width, Height = height, PixelFormat = format };
            _callback?.Invoke(new NewBufferParam(this), null);
        }

        /// <summary>
        /// The timeout is ignored. This returns the latest frame at once, so it can be the same
        /// frame again, or an empty image before the first frame. It does not wait for the next
        /// buffer the way StApi does.
        /// </summary>
        public CStStreamBuffer RetrieveBuffer(uint timeout) => new CStStreamBuffer(_latest);

        public void Dispose() { _cameraSending = false; _timer?.Dispose(); _timer = null; }

        private class NewBufferParam : IStCallbackParamGenTLEventNewBuffer
        {
            private readonly CStDataStream _stream;
            public NewBufferParam(CStDataStream stream) { _stream = stream; }
            public eStCallbackType CallbackType => eStCallbackType.StCallbackType_GenTLEvent_NewBuffer;
            public CStDataStream GetIStDataStream() => _stream;
        }
    }

    public class CStStreamBuffer : IDisposable
    {
        private readonly StImage _image;

        internal CStStreamBuffer(StImage image) { _image = image ?? new StImage(); }

        public IStStreamBufferInfo GetIStStreamBufferInfo() => _image;

        public IStImage GetIStImage() => _image;

        public void Dispose() { }
    }

    public class CStImageBuffer : IDisposable
    {
        internal StImage Image = new StImage();

        public IStImage GetIStImage() => Image;

        public void Dispose() { }
    }

    /// <summary>Features as text: "Name=\tValue" lines (a loaded text may leave out the tab).</summary>
    public class CStFeatureBag : IDisposable
    {
        private string _text = "";

        public void StoreStringToBag(string text) => _text = text;

        public void StoreNodeMapToBag(INodeMap nodeMap) =>
            _text = string.Concat(nodeMap.Features.Select(feature => feature.Key + "=\t" + feature.Value + "\n"));

        public void SaveToString(out string text) => text = _text;

        public bool Load(INodeMap nodeMap, bool verify, out string[] errorMessages)
        {
            var errors = new List<string>();
            foreach (var line in _text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var parts = line.Split('=', 2);
                if (parts.Length == 2 && nodeMap.Features.ContainsKey(parts[0].Trim()))
                    nodeMap.Features[parts[0].Trim()] = parts[1].Trim();
                else
                    errors.Add("Unknown feature: " + line);
            }
            errorMessages = errors.ToArray();
            return errors.Count == 0;
        }

        public void Dispose() { }
    }

    public static class CStApiDotNet
    {
        public static CStImageBuffer CreateStImageBuffer() => new CStImageBuffer();

        public static CStFeatureBag CreateStFeatureBag() => new CStFeatureBag();
    }

    /// <summary>Converts Mono8, BayerRG8 (each 2x2 cell as one colour), RGB8 and BGR8 to packed RGB8.</summary>
    public class CStPixelFormatConverter : IDisposable
    {
        /// <summary>
        /// Ignored in this stub: the output is always packed RGB8, whatever format is set. The real
        /// converter produces the chosen format.
        /// </summary>
        public eStPixelFormatNamingConvention DestinationPixelFormat { get; set; }

        public void Convert(IStImage source, CStImageBuffer destination)
        {
            var image = (StImage)source;
            var rgb = new byte[image.Width * image.Height * 3];
            for (var y = 0; y < image.Height; y++)
            {
                for (var x = 0; x < image.Width; x++)
                {
                    var o = (y * image.Width + x) * 3;
                    switch (image.PixelFormat)
                    {
                        case "RGB8": Array.Copy(image.Data, o, rgb, o, 3); break;
                        case "BGR8": rgb[o] = image.Data[o + 2]; rgb[o + 1] = image.Data[o + 1]; rgb[o + 2] = image.Data[o]; break;
                        case "BayerRG8":
                            int cx = x & ~1, cy = y & ~1, nx = Math.Min(cx + 1, image.Width - 1), ny = Math.Min(cy + 1, image.Height - 1);
                            rgb[o] = image.Data[cy * image.Width + cx];
                            rgb[o + 1] = image.Data[cy * image.Width + nx];
                            rgb[o + 2] = image.Data[ny * image.Width + nx];
                            break;
                        default: rgb[o] = rgb[o + 1] = rgb[o + 2] = image.Data[y * image.Width + x]; break;
                    }
                }
            }
            destination.Image = new StImage { Data = rgb, Width = image.Width, Height = image.Height, PixelFormat = "RGB8" };
        }

        public void Dispose() { }
    }
}
