/*
 * Client for a remote prediction service reached over plain HTTP. Load posts a runtime name to the
 * host's runtime/load endpoint and builds an instance holding the host, runtime name, task names
 * and inspectors. Predict then posts image bytes to runtime/predict and wraps the parsed output,
 * and Dispose posts to runtime/close. All requests share one HttpClient per host name from a
 * static cache guarded by a lock, and block on the async send through .Result. Failures inside
 * each request are logged and rethrown as ApplicationException around the original.
 */
using Belsarel.VI.App.Web.Predictor.Data.Requests;
using Belsarel.VI.App.Web.Predictor.Data.Responses;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Belsarel.VI.Core.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Belsarel.Rennemex.Runtime
{
    public class WebPredictor : IPredictor, IDisposable
    {
        #region Variables

        /// <summary>
        /// 3 * 60 = 180 seconds; GetHttpClientFromInstance turns this into the HttpClient.Timeout
        /// of 180,000 ms.
        /// </summary>
        private const int _TimeOutWindowsSecondsCount = 3 * 60; //default(HttpClient) = 100 [s]
        /// <summary>
        /// 180 * 1000 / 3 = 60,000 ms. A pooled connection to the host is closed and reopened after
        /// one minute of use.
        /// </summary>
        private const int _ConnectionLeaseTimeoutMillisecondsCount = _TimeOutWindowsSecondsCount * 1000 / 3;

        private const string _ApplicationJson = "application/json";
        private const string _HttpProtocol = "http://";

        /// <summary>
        /// Keyed by the exact hostName string using the default case-sensitive comparer, so
        /// "server" and "SERVER" get separate clients. Entries are never removed.
        /// </summary>
        private static Dictionary<string, HttpClient> _HttpClients = new Dictionary<string, HttpClient>();
        /// <summary>
        /// Makes the check-then-add in GetHttpClientFromInstance atomic across threads.
        /// </summary>
        private static object _InstanceLocking = new object();

        #endregion

        #region Properties

        public IReadOnlyCollection<string> TaskNames { get; set; }

        public IReadOnlyCollection<ITaskInspector> TaskInspectors { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Set only by Load's object initializer. CloseRuntime treats an empty value as nothing to
        /// close.
        /// </summary>
        private string _HostName;
        private string _RuntimeName;
        private bool _IsDisposed;

        /// <summary>
        /// Private, so instances only come from Load, which fills in the host and runtime.
        /// </summary>
        private WebPredictor()
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Sends a GET to the runtimes endpoint of the host and returns the RuntimeNames list from
        /// the JSON reply.
        /// </summary>
        public static IList<string> GetAvailableRuntimeNames(string hostName)
        {
            // An empty string also throws ArgumentNullException. This check is outside the try, so
            // it is not wrapped.
            if (string.IsNullOrEmpty(hostName)) { throw new ArgumentNullException(nameof(hostName)); }

            try
            {
                var predictApiClient = GetHttpClientFromInstance(hostName);
                using (var message = new HttpRequestMessage(HttpMethod.Get, $"{_HttpProtocol}{hostName}/runtimes"))
                {                    
                    message.Headers.Accept.Clear();
                    message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(_ApplicationJson));

                    // .Result blocks the caller. A send failure or timeout arrives as an
                    // AggregateException, which the catch below wraps.
                    using (var response = predictApiClient.SendAsync(message).Result)
                    {
                        // A non-success status throws HttpRequestException, which is also caught
                        // and wrapped.
                        response.EnsureSuccessStatusCode();

                        var data = JsonSerializer.FromJsonString<GetRuntimesResponse>(response.Content.ReadAsStringAsync().Result);
                        return data.RuntimeNames;
                    }
                }
            }
            catch (Exception e)
            {
                // Logged before rethrowing, so every failure inside the try appears in the log
                // even when the caller handles the exception.
                LogManager.Logger.Error("Get available runtime names error from WEB api request", e);
                throw new ApplicationException("Get available runtime names error from WEB api request", e);
            }
        }
        /// <summary>
        /// Asks the host to load the named runtime and returns a predictor bound to that host and
        /// runtime name.
        /// </summary>
        public static IPredictor Load(string hostName, string runtimeName)
        {
            if (string.IsNullOrEmpty(hostName)) { throw new ArgumentNullException(nameof(hostName)); }
            if (string.IsNullOrEmpty(runtimeName)) { throw new ArgumentNullException(nameof(runtimeName)); }

            try
            {
                var predictApiClient = GetHttpClientFromInstance(hostName);
                using (var message = new HttpRequestMessage(HttpMethod.Post, $"{_HttpProtocol}{hostName}/runtime/load"))
                {
                    message.Headers.Accept.Clear();
                    message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(_ApplicationJson));
                    
                    var parameter = new RuntimeAccessRequest();
                    // The same MachineName and RuntimeName pair is sent again by Predict and
                    // CloseRuntime.
                    parameter.MachineName = Environment.MachineName;
                    parameter.RuntimeName = runtimeName;

                    using (var content = new StringContent(JsonSerializer.ToJsonString(parameter), Encoding.UTF8, _ApplicationJson))
                    {
                        message.Content = content;
                        using (var response = predictApiClient.SendAsync(message).Result)
                        {
                            response.EnsureSuccessStatusCode();

                            var predictor = JsonSerializer.FromJsonString<LoadRuntimeResponse>(response.Content.ReadAsStringAsync().Result);
                            // Each Key/Value entry of the response becomes a Core.TaskInspector. A
                            // null TaskInspectors makes Select throw, and that is wrapped as a
                            // load error.
                            return new WebPredictor()
                            {
                                TaskNames = predictor.TaskNames,
                                TaskInspectors = predictor.TaskInspectors.Select(item => new Core.TaskInspector(item.Key, item.Value)).ToList(),

                                _HostName = hostName,
                                _RuntimeName = runtimeName,
                            };
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("Load runtime api request error", e);
                throw new ApplicationException("Load runtime api request error", e);
            }
        }

        /// <summary>
        /// Reads the whole file into memory. File errors come from outside the try and are not
        /// wrapped as ApplicationException.
        /// </summary>
        public IPredictionResult Predict(string imageFilePath)
        {
            if (string.IsNullOrEmpty(imageFilePath)) { throw new ArgumentNullException(nameof(imageFilePath)); }

            return Predict(File.ReadAllBytes(imageFilePath));
        }
        /// <summary>
        /// Sends the raw bytes inside a JSON PredictRequest. It needs an instance made by Load,
        /// because it uses the stored host and runtime name.
        /// </summary>
        public IPredictionResult Predict(byte[] image)
        {
            if (image == null) { throw new ArgumentNullException(nameof(image)); }

            try
            {
                var predictApiClient = GetHttpClientFromInstance(_HostName);
                using (var message = new HttpRequestMessage(HttpMethod.Post, $"{_HttpProtocol}{_HostName}/runtime/predict"))
                {
                    message.Headers.Accept.Clear();
                    message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(_ApplicationJson));

                    var parameter = new PredictRequest();
                    parameter.MachineName = Environment.MachineName;
                    parameter.RuntimeName = _RuntimeName;

                    parameter.Image = image;

                    using (var content = new StringContent(JsonSerializer.ToJsonString(parameter), Encoding.UTF8, _ApplicationJson))
                    {
                        message.Content = content;
                        using (var response = predictApiClient.SendAsync(message).Result)
                        {
                            response.EnsureSuccessStatusCode();

                            // The whole body is read as a string and parsed by
                            // PredictOutput.LoadFromJson before it is wrapped.
                            return new Core.PredictionResult(VI.Core.Prediction.Image.Output.PredictOutput.LoadFromJson(response.Content.ReadAsStringAsync().Result));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("Predict api request error", e);
                throw new ApplicationException("Predict api request error", e);
            }
        }
        /// <summary>
        /// Only IBelsarelImageInternal images are accepted, and they are re-encoded as JPEG before
        /// sending. Any other type throws NotSupportedException; for a null image the exception
        /// message is null.
        /// </summary>
        public virtual IPredictionResult Predict(IBelsarelImage image)
        {
            switch (image)
            {
                case IBelsarelImageInternal belsarelImage:
                    return Predict(belsarelImage.InternalImage.ToBytes("jpg"));
                default:
                    throw new NotSupportedException(image?.GetType().ToString());
            }
        }
        
        /// <summary>
        /// Tells the host to release this caller's runtime. It returns quietly when the host or
        /// runtime name is empty.
        /// </summary>
        private void CloseRuntime()
        {
            if (string.IsNullOrEmpty(_HostName)) { return; }
            if (string.IsNullOrEmpty(_RuntimeName)) { return; }

            try
            {
                var predictApiClient = GetHttpClientFromInstance(_HostName);
                using (var message = new HttpRequestMessage(HttpMethod.Post, $"{_HttpProtocol}{_HostName}/runtime/close"))
                {
                    message.Headers.Accept.Clear();
                    message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(_ApplicationJson));

                    var parameter = new RuntimeAccessRequest();
                    parameter.MachineName = Environment.MachineName;
                    parameter.RuntimeName = _RuntimeName;

                    using (var content = new StringContent(JsonSerializer.ToJsonString(parameter), Encoding.UTF8, _ApplicationJson))
                    {
                        message.Content = content;
                        using (var response = predictApiClient.SendAsync(message).Result)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("Close runtime api request error", e);
                // The rethrow reaches Dispose before _IsDisposed is set, so a later Dispose call
                // sends the close request again.
                throw new ApplicationException("Close runtime api request error", e);
            }
        }
        /// <summary>
        /// Returns the shared client for hostName. The first caller for a host sets up the service
        /// point and creates the client.
        /// </summary>
        private static HttpClient GetHttpClientFromInstance(string hostName)
        {
            lock (_InstanceLocking)
            {
                if (_HttpClients.ContainsKey(hostName) == false)
                {
                    // The lease timeout is set once, when the host's client is first created.
                    var servicePoint = System.Net.ServicePointManager.FindServicePoint(new Uri($"{_HttpProtocol}{hostName}"));
                    if (servicePoint != null)
                    {
                        servicePoint.ConnectionLeaseTimeout = _ConnectionLeaseTimeoutMillisecondsCount;
                    }
                    var client = new HttpClient();
                    // 180 * 1000 = 180,000 ms, so a request blocked on .Result waits at most three
                    // minutes.
                    client.Timeout = TimeSpan.FromMilliseconds(_TimeOutWindowsSecondsCount * 1000);

                    _HttpClients.Add(hostName, client);
                }
                return _HttpClients[hostName];
            }
        }

        /// <summary>
        /// The close request is only sent when disposing is true. A repeat call after a successful
        /// dispose returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_IsDisposed) { return; }

            if (disposing)
            {
                CloseRuntime();
            }

            _IsDisposed = true;
        }
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already done the cleanup, so finalization is suppressed.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
