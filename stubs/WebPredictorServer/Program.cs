// Stand-in for the web predictor server that 014's WebPredictor calls: a plain stand-in on
// 127.0.0.1. It lists the runtime files (*.mtrun) of its folder and loads and predicts them
// through 014's Predictor, so a load meets the same licence check as Predictor.Load.
using System;
using System.Threading;

namespace WebPredictorServer
{
    public static class Program
    {
        /// <summary>
        /// Arguments: port [runtime folder, default the current folder]. Runs until Ctrl+C.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: WebPredictorServer <port> [runtime folder]");
                return 2;
            }

            var folder = args.Length > 1 ? args[1] : Environment.CurrentDirectory;
            using (var stop = new ManualResetEventSlim())
            using (var server = new Server(port, folder))
            {
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                server.Start();
                Console.WriteLine($"Web predictor server on http://127.0.0.1:{port}/ serving {folder}");
                stop.Wait();
            }
            return 0;
        }
    }
}
