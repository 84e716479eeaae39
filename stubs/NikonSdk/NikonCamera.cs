// Stand-in for the Nikon camera SDK: a plain stand-in with one connected camera (a D810) whose
// live view hands out frames made from its settings (Width, Height, PixelFormat Mono8/BGR8) with
// a pattern that moves every frame.
using System;
using System.Collections.Generic;

namespace Nikon.Sdk
{
    public class NikonSdkException : Exception
    {
        public NikonSdkException(string message) : base(message) { }
    }

    public static class NikonCameraSystem
    {
        private static readonly string[] ConnectedModels = { "D810" };

        public static IReadOnlyList<string> FindCameras() => ConnectedModels;

        /// <summary>Opens the connected camera of the model, or throws when there is none.</summary>
        public static NikonCamera Open(string model)
        {
            if (Array.IndexOf(ConnectedModels, model) < 0)
            {
                throw new NikonSdkException("No " + model + " camera is connected.");
            }
            return new NikonCamera(model);
        }
    }

    public class NikonFrame
    {
        public int Width { get; internal set; }

        public int Height { get; internal set; }

        public int Channels { get; internal set; }

        public byte[] Data { get; internal set; }
    }

    public class NikonCamera : IDisposable
    {
        private int _frame;

        internal NikonCamera(string model)
        {
            Model = model;
        }

        public string Model { get; }

        public string SerialNumber => "3000001";

        public IDictionary<string, string> Settings { get; } = new Dictionary<string, string>
        {
            { "Width", "1024" }, { "Height", "680" }, { "PixelFormat", "BGR8" },
        };

        public bool IsLiveViewOn { get; private set; }

        public void StartLiveView() => IsLiveViewOn = true;

        public void StopLiveView() => IsLiveViewOn = false;

        public NikonFrame GetLiveViewFrame()
        {
            if (!IsLiveViewOn) throw new NikonSdkException("Live view is off.");
            int width = int.Parse(Settings["Width"]), height = int.Parse(Settings["Height"]);
            var channels = Settings["PixelFormat"] == "Mono8" ? 1 : 3;
            var data = new byte[width * height * channels];
            var f = _frame++;
            for (var i = 0; i < data.Length; i++)
            {
                var pixel = i / channels;
                data[i] = (byte)(pixel % width + pixel / width + 8 * f + 85 * (i % channels));
            }
            return new NikonFrame { Width = width, Height = height, Channels = channels, Data = data };
        }

        public void Dispose() => IsLiveViewOn = false;
    }
}
