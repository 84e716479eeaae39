/*
 * Builds and owns the list of video capture devices that can deliver color frames. Initialize
 * first clears earlier devices. On a worker thread that it blocks on, it pairs each media frame
 * source group with a video capture device by display name, wraps the group's first color source
 * in a WindowsDevice, and numbers devices whose names repeat. Each device's StartCapture event
 * comes back here, so that while UseSigleDevice is true, starting one device stops the others.
 * Dispose stops, detaches and disposes every device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Logging;
using Windows.Devices.Enumeration;
using Windows.Media.Capture.Frames;

namespace Belsarel.VI.Core.Imaging.VideoCapture.Windows
{
    /// <summary>
    /// Windows環境でのイメージ撮影デバイスマネージャー
    /// </summary>
    public class WindowsDeviceManager : IDeviceManager, IDisposable
    {
        /// <summary>
        /// このプロセスでデバイスが起動時同時起動を許可するのは一つだけであるか否かを
        /// 取得、設定する。
        /// </summary>
        public bool UseSigleDevice { get; set; } = true;

        /// <summary>
        /// 使用可能なデバイスのリストを取得する
        /// </summary>
        public IList<IDevice> Devices { get; private set; } = new List<IDevice>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WindowsDeviceManager()
        {
        }

        /// <summary>
        /// 初期化する。
        /// </summary>
        public void Initialize()
        {
            // Removes devices from a previous call first, so calling Initialize again does not
            // leave duplicate entries or duplicate event handlers.
            ClearDevices();

            // 別スレッドで実行し、終了を待つ
            Task.Run(async () =>
            {
                // デバイス一覧を取得
                LogManager.Logger.Debug("利用可能なデバイス一覧を取得。");
                // An exception thrown inside this asynchronous work reaches the caller of
                // Initialize wrapped in an AggregateException from Wait.
                var deviceInformationCollection = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
                // ソースグループ一覧を取得
                LogManager.Logger.Debug("利用可能なソースグループ一覧を取得。");
                var mediaFrameSourceGroupList = await MediaFrameSourceGroup.FindAllAsync();
                // A group is kept only when some device found above has a Name equal to the
                // group's DisplayName, so matching depends on identical display strings.
                foreach (var mediaFrameSourceGroup in mediaFrameSourceGroupList)
                {
                    // デバイスに含まれないソースグループは除外
                    if (!deviceInformationCollection.Any(device => device.Name == mediaFrameSourceGroup.DisplayName))
                    {
                        LogManager.Logger.Debug("利用可能なデバイスに含まれないソース = " + mediaFrameSourceGroup.DisplayName);
                        continue;
                    }

                    // ソースグループから使用可能なソースを取得
                    MediaFrameSourceInfo mediaFrameSourceInfo = null;
                    // Only the first Color source of a group is used; other kinds such as infrared
                    // or depth are logged and skipped, and any later Color sources in the same
                    // group are ignored.
                    foreach (var sourceInfo in mediaFrameSourceGroup.SourceInfos)
                    {
                        // ビデオプレビューが可能なソースのみリストに含める
                        if (sourceInfo.SourceKind == MediaFrameSourceKind.Color)
                        {
                            mediaFrameSourceInfo = sourceInfo;
                            break;
                        }
                        else
                        {
                            LogManager.Logger.Debug("利用しないソース : Type =" + sourceInfo.MediaStreamType.ToString() +  ", Kind = " + sourceInfo.SourceKind.ToString());
                        }
                    }
                    // A group with no Color source is dropped without creating a device.
                    if (mediaFrameSourceInfo == null)
                    {
                        LogManager.Logger.Debug("ビデオプレビュー不可のソース = " + mediaFrameSourceGroup.DisplayName);
                        continue;
                    }

                    // If building one device fails, the failure is logged as a warning and the
                    // loop goes on, so one faulty group does not stop the others from being
                    // listed.
                    try
                    {
                        var device = new WindowsDevice(mediaFrameSourceGroup, mediaFrameSourceInfo);
                        device.StartCapture += DeviceOnStartCapture;

                        Devices.Add(device);
                    }
                    catch (Exception e)
                    {
                        LogManager.Logger.Warning("デバイス初期化異常。", e);
                        // 続行
                    }
                }
                // A failure here is only logged, which can leave names partly numbered while every
                // device stays in the list.
                try
                {
                    // 同じ名称のデバイス名の最後に「(n)」を付加して一意とする
                    foreach (var supportedDevice in Devices)
                    {
                        // 名称が同じデバイスを取得
                        var sameNames = Devices.Where(device => device.Name == supportedDevice.Name);
                                                                                         // Example: two devices named Cam become Cam(1) and
                                                                                         // Cam(2), ordered by SourceGroupId. The Where query
                                                                                         // is lazy and reads current names, so once a device
                                                                                         // is renamed it no longer counts as a duplicate when
                                                                                         // the loop reaches it.
                                                                                         if (sameNames.Count() > 1)
                        {
                            // 名称が同じ場合はソースグループID順に番号を付加
                            var orderedList = sameNames.Cast<WindowsDevice>().OrderBy(device => device.SourceGroupId).ToList();
                            for (int n = 0; n < orderedList.Count(); n++)
                            {
                                orderedList[n].SetDeviceName(orderedList[n].Name + "(" + (n + 1).ToString() + ")");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogManager.Logger.Warning("デバイス名重複補正処理異常。", e);
                }
            }).Wait();
        }

        /// <summary>
        /// デバイスのキャプチャ開始が要求された場合、単一デバイス起動モードであれば
        /// 要求元以外のデバイスを停止する。
        /// </summary>
        private void DeviceOnStartCapture(object sender, EventArgs e)
        {
            // The loop body runs at most once and its breaks act as early exits; when
            // UseSigleDevice is false or the sender is not a WindowsDevice, no device is stopped.
            while (UseSigleDevice)
            {
                if (!(sender is WindowsDevice acceptedDevice))
                {
                    break;
                }
                foreach (var device in Devices)
                {
                    // Devices are told apart by Name rather than by reference, which relies on
                    // Initialize's numbering to keep the names distinct.
                    if (device is WindowsDevice && ((WindowsDevice)device).Name != acceptedDevice.Name)
                    {
                        ((WindowsDevice)device).StopCapture();
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Every entry is cast to IDisposable, so each listed device must implement it. The handler
        /// is removed so that a disposed device no longer calls DeviceOnStartCapture.
        /// </summary>
        private void ClearDevices()
        {
            foreach (var device in Devices)
            {
                if (device is WindowsDevice device2)
                {
                    // 開始動作中なら停止、開始イベントハンドラ削除
                    device2.StopCapture();
                    device2.StartCapture -= DeviceOnStartCapture;
                }
                ((IDisposable)device).Dispose();
            }
            Devices.Clear();
        }

        private bool _disposed = false;

        /// <summary>
        /// Dispose() および Finalize() からコールされる共通の破棄処理を実施する。
        /// 引数が true である場合には、他のマネージベースのオブジェクトも破棄する
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // After the first call, further calls do nothing.
            if (_disposed)
                return;
            // The finalizer passes false, so devices are stopped and disposed only through an
            // explicit Dispose call and never from the finalizer thread.
            if (disposing)
            {
                ClearDevices();
            }
            _disposed = true;
        }

        /// <summary>
        /// ファイナライザ
        /// </summary>
        ~WindowsDeviceManager() => Dispose(false);

        /// <summary>
        /// アンマネージドリソースとマネージドリソースを開放する
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Finalization can be skipped because Dispose(true) has already done all the work.
            GC.SuppressFinalize(this);
        }
    }
}
