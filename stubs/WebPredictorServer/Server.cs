// Stand-in for the web predictor server that 014's WebPredictor calls: a plain stand-in.
// Routes: GET /runtimes, POST /runtime/load, /runtime/predict, /runtime/close, with the
// request and response types of Belsarel.VI.App.Web.Predictor.Data.
using Belsarel.Rennemex.Runtime;
using Belsarel.Rennemex.Runtime.Core;
using Belsarel.VI.App.Web.Predictor.Data.Requests;
using Belsarel.VI.App.Web.Predictor.Data.Responses;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Serialization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace WebPredictorServer
{
    public sealed class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;
        private readonly ConcurrentDictionary<string, IPredictor> _predictors = new ConcurrentDictionary<string, IPredictor>();

        public Server(int port, string folder)
        {
            _folder = folder ?? throw new ArgumentNullException(nameof(folder));
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var route = $"{request.HttpMethod} {request.Url.AbsolutePath.TrimEnd('/')}";
            try
            {
                switch (route)
                {
                    case "GET /runtimes":
                        Reply(context, HttpStatusCode.OK, JsonSerializer.ToJsonString(new GetRuntimesResponse { RuntimeNames = RuntimeNames() }));
                        break;
                    case "POST /runtime/load":
                        Reply(context, HttpStatusCode.OK, JsonSerializer.ToJsonString(LoadRuntime(Read<RuntimeAccessRequest>(request))));
                        break;
                    case "POST /runtime/predict":
                        var predictRequest = Read<PredictRequest>(request);
                        if (!_predictors.TryGetValue(Key(predictRequest), out var predictor))
                        {
                            Reply(context, HttpStatusCode.NotFound, $"Runtime '{predictRequest.RuntimeName}' is not loaded.");
                            break;
                        }
                        Reply(context, HttpStatusCode.OK, PredictionResultConvertor.SerializeToJsonString(predictor.Predict(predictRequest.Image)));
                        break;
                    case "POST /runtime/close":
                        if (_predictors.TryRemove(Key(Read<RuntimeAccessRequest>(request)), out var closed))
                        {
                            closed.Dispose();
                        }
                        Reply(context, HttpStatusCode.OK, "");
                        break;
                    default:
                        Reply(context, HttpStatusCode.NotFound, $"No route {route}.");
                        break;
                }
            }
            catch (FileNotFoundException e)
            {
                Reply(context, HttpStatusCode.NotFound, e.Message);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"{route}: {e.Message}");
                Reply(context, HttpStatusCode.InternalServerError, e.Message);
            }
        }

        private List<string> RuntimeNames()
        {
            return Directory.GetFiles(_folder, "*" + PredictRuntime.Extension)
                .Select(Path.GetFileNameWithoutExtension).OrderBy(name => name).ToList();
        }

        private LoadRuntimeResponse LoadRuntime(RuntimeAccessRequest request)
        {
            var path = Path.Combine(_folder, request.RuntimeName + PredictRuntime.Extension);
            if (!RuntimeNames().Contains(request.RuntimeName))
            {
                throw new FileNotFoundException($"Runtime '{request.RuntimeName}' is not in the folder.");
            }

            // The licence directory is the runtime folder. Predictor.Load keeps the licence check.
            var predictor = Predictor.Load(path, _folder);
            _predictors.AddOrUpdate(Key(request), predictor, (key, old) => { old.Dispose(); return predictor; });
            return new LoadRuntimeResponse
            {
                TaskNames = predictor.TaskNames.ToList(),
                TaskInspectors = predictor.TaskInspectors.OfType<TaskInspector>()
                    .ToDictionary(inspector => inspector.TaskName, inspector => inspector.InnerTaskInspector),
            };
        }

        private static string Key(RuntimeAccessRequest request) => $"{request.MachineName}/{request.RuntimeName}";

        private static T Read<T>(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return JsonSerializer.FromJsonString<T>(reader.ReadToEnd());
            }
        }

        private static void Reply(HttpListenerContext context, HttpStatusCode status, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body ?? "");
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = status == HttpStatusCode.OK ? "application/json" : "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
            foreach (var predictor in _predictors.Values)
            {
                predictor.Dispose();
            }
            _predictors.Clear();
        }
    }
}
