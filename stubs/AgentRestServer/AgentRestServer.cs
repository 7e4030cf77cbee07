// Stand-in for the monitoring agent's REST API, which is another program and not part of this
// project. It serves only the three calls that AgentRestApi makes, on localhost:4007:
// GET /wbm/id, GET /wbm/config and GET /wbm/measure, taking the config from a text file.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class AgentRestServer
    {
        private readonly HttpListener Listener = new HttpListener();
        private readonly string ConfigPath;
        private readonly TextWriter Output;
        private string LastConfigText;
        private int ConfigId;

        /// <summary>
        /// Serves the text of the file at configPath and prints each report to output.
        /// </summary>
        public AgentRestServer(string configPath, TextWriter output)
        {
            ConfigPath = configPath;
            Output = output;
            Listener.Prefixes.Add("http://localhost:4007/wbm/");
        }

        public static void Main(string[] args)
        {
            new AgentRestServer(args[0], Console.Out).Start();
            Console.WriteLine("Serving " + args[0] + " on http://localhost:4007/wbm/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            Listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = Listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                var body = Encoding.UTF8.GetBytes(Answer(context.Request, context.Response));
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private string Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            switch (request.Url.AbsolutePath)
            {
                case "/wbm/id":
                    // A new id exactly when the file's text changed since the last answer.
                    string configText = File.ReadAllText(ConfigPath);
                    if (configText != LastConfigText)
                    {
                        ConfigId++;
                        LastConfigText = configText;
                    }
                    return ConfigId.ToString();
                case "/wbm/config":
                    return File.ReadAllText(ConfigPath);
                case "/wbm/measure":
                    var query = request.QueryString;
                    Output.WriteLine("report: filtername={0} tag={1} timestamp={2} responsetime={3} browser={4}",
                        query["filtername"], query["tag"], query["timestamp"], query["responsetime"], query["browser"]);
                    return "";
                default:
                    response.StatusCode = 404;
                    return "";
            }
        }
    }
}
