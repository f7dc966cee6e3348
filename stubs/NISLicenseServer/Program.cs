// Stand-in for the NIS licence web service that DbCapOCRServer (007) reaches through its
// IntegrationServerUrl setting (GET and POST on /api/license/...). It grants no licence: every
// request is answered with a JSON refusal ({"code":403,...}). It listens on 127.0.0.1 only and
// stops by itself.
//   NISLicenseServer.exe [port (31460)] [seconds to run (600)]
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace NISLicenseServer
{
    public static class Program
    {
        public const string Refusal = "{\"code\":403,\"errorMessage\":\"Licence refused: this licence server grants no OCR licence.\",\"result\":null}";

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 31460;
            int seconds = args.Length > 1 ? int.Parse(args[1]) : 600;
            HttpListener listener = Start(port);
            Console.WriteLine("Refusing licence server on http://127.0.0.1:{0}/ for {1}s", port, seconds);
            Thread.Sleep(seconds * 1000);
            listener.Close();
        }

        /// <summary>Starts answering on http://127.0.0.1:port/ until the listener is closed.</summary>
        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    using (var reader = new StreamReader(context.Request.InputStream)) reader.ReadToEnd();
                    Console.WriteLine("{0} {1}: refused", context.Request.HttpMethod, context.Request.Url.AbsolutePath);
                    byte[] body = Encoding.UTF8.GetBytes(Refusal);
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
