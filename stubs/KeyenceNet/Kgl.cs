// Stand-in for Keyence.NET (the Keyence camera library): a plain stand-in that finds one camera
// and, while acquiring, fills the queued buffer with a frame made from its parameters (Width,
// Height, Format Mono8/Mono12/BayerRG8) with a pattern that moves every frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Keyence.NET
{
    public enum KglResult
    {
        SUCCESS = 0,
        E_INVALIDHANDLE,
        E_NOTINITIALIZED,
        E_NOTFOUND,
        TIMEOUT,
    }

    public class KglSystem : IDisposable
    {
        internal static bool IsInitialized;
        private bool _found;

        public static KglResult initialize()
        {
            IsInitialized = true;
            return KglResult.SUCCESS;
        }

        public KglResult find()
        {
            _found = IsInitialized;
            return _found ? KglResult.SUCCESS : KglResult.E_NOTINITIALIZED;
        }

        public uint getDeviceCount() => _found ? 1u : 0u;

        public KglDeviceInfo getDeviceInfo(uint index)
        {
            if (!_found || index != 0) throw new ArgumentOutOfRangeException(nameof(index));
            return new KglDeviceInfo();
        }

        public void Dispose() { }
    }

    public class KglDeviceInfo : IDisposable
    {
        public string getModelName() => "VJ-880M";

        public string getManufacturerInfo() => "KEYENCE,VJ Series";

        public string getSerialNumber() => "00000001";

        public string getIPAddress() => "127.0.0.1";

        public void Dispose() { }
    }

    /// <summary>The camera's parameters; reading one it does not have throws.</summary>
    public class KglParameters
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>
        {
            { "DeviceModelName", "VJ-880M" }, { "Format", "Mono8" }, { "Width", 640L }, { "Height", 480L },
            { "DeviceConfigurationMode", 0L }, { "DeviceConfigurationStatus", "" },
            { "TriggerMode", true }, { "TriggerParam", 1L }, { "SceneMode", "Independent" }, { "Scene", 1L },
            { "DepthOfFieldEnable", 1L },
        };

        public object this[string name]
        {
            get => _values.TryGetValue(name, out var value) ? value : throw new KeyNotFoundException(name);
            set => _values[name] = value;
        }
    }

    public class KglDevice : IDisposable
    {
        internal bool Connected;

        public KglParameters DeviceParameters { get; } = new KglParameters();

        public KglResult connect(string ipAddress)
        {
            Connected = true;
            return KglResult.SUCCESS;
        }

        public KglResult disconnect()
        {
            Connected = false;
            return KglResult.SUCCESS;
        }

        internal int BytesPerPixel => DeviceParameters["Format"].ToString().StartsWith("Mono12") ? 2 : 1;

        public uint getPayloadSize() =>
            (uint)(Convert.ToInt32(DeviceParameters["Width"]) * Convert.ToInt32(DeviceParameters["Height"]) * BytesPerPixel);

        /// <summary>Reads "Name=Value" lines; whole numbers and true/false keep their type.</summary>
        public KglResult importDeviceParameters(string path)
        {
            if (!Connected || !File.Exists(path)) return KglResult.E_INVALIDHANDLE;
            foreach (var line in File.ReadAllLines(path))
            {
                var parts = line.Split('=', 2);
                if (parts.Length != 2) continue;
                var text = parts[1].Trim();
                DeviceParameters[parts[0].Trim()] = long.TryParse(text, out var number) ? number
                    : bool.TryParse(text, out var flag) ? flag : (object)text;
            }
            return KglResult.SUCCESS;
        }

        public void Dispose() { }
    }

    public class KglBuffer : IDisposable
    {
        private IntPtr _data;
        private uint _size;
        internal uint AcquiredSize;

        public KglResult allocate(uint size)
        {
            free();
            _data = Marshal.AllocHGlobal((int)size);
            _size = size;
            return KglResult.SUCCESS;
        }

        internal void Fill(int frame, uint size)
        {
            AcquiredSize = Math.Min(size, _size);
            var bytes = new byte[AcquiredSize];
            for (var i = 0; i < bytes.Length; i++) bytes[i] = (byte)(i + 8 * frame + i / 640);
            Marshal.Copy(bytes, 0, _data, bytes.Length);
        }

        public uint getAcquiredSize() => AcquiredSize;

        public IntPtr getDataPointer() => _data;

        public void free()
        {
            if (_data != IntPtr.Zero) Marshal.FreeHGlobal(_data);
            _data = IntPtr.Zero;
            _size = 0;
        }

        public void Dispose() => free();
    }

    /// <summary>A queued buffer is filled with the next frame once acquisition runs.</summary>
    public class KglStream : IDisposable
    {
        private KglDevice _device;
        private readonly Queue<KglBuffer> _queued = new Queue<KglBuffer>();
        private bool _acquiring;
        private int _frame;

        public KglResult open(KglDevice device)
        {
            if (!device.Connected) return KglResult.E_INVALIDHANDLE;
            _device = device;
            return KglResult.SUCCESS;
        }

        public KglResult close(KglDevice device)
        {
            _device = null;
            _queued.Clear();
            return KglResult.SUCCESS;
        }

        public KglResult queueBuffer(KglBuffer buffer)
        {
            if (_device == null) return KglResult.E_INVALIDHANDLE;
            _queued.Enqueue(buffer);
            return KglResult.SUCCESS;
        }

        public KglResult startAcquisition(KglDevice device)
        {
            _acquiring = _device == device;
            return _acquiring ? KglResult.SUCCESS : KglResult.E_INVALIDHANDLE;
        }

        public KglResult stopAcquisition(KglDevice device)
        {
            _acquiring = false;
            return KglResult.SUCCESS;
        }

        public KglResult retrieveBuffer(out KglBuffer buffer, out KglResult bufferResult, uint timeout)
        {
            buffer = null;
            bufferResult = KglResult.TIMEOUT;
            if (!_acquiring || _queued.Count == 0) return KglResult.TIMEOUT;
            buffer = _queued.Dequeue();
            buffer.Fill(_frame++, _device.getPayloadSize());
            bufferResult = KglResult.SUCCESS;
            return KglResult.SUCCESS;
        }

        public void Dispose() { }
    }
}
