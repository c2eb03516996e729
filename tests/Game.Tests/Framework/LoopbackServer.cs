/*
 * A background thread takes requests one at a time, records each one under a lock and writes back
 * the test's answer. Dispose closes the listener, which ends that thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Game.Tests.Framework
{
    // A game server of the test's own on 127.0.0.1: records each request ("METHOD path body") and
    // answers it with the text that the test's function gives.
    internal sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string, string> _answer;
        public readonly List<string> Requests = new List<string>();

        public LoopbackServer(Func<string, string> answer, int port = 0)
        {
            _answer = answer;
            // When no port is given, an unused one is found. A test can pass its own port to start
            // a server where its client is already pointed.
            Port = port != 0 ? port : FreePort();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) {IsBackground = true}.Start();
        }

        public int Port { get; private set; }

        public string Url
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the system pick an unused loopback port, which is read back
            // and released for the listener to take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose has closed the listener, and returning here
                    // ends the serving thread.
                    return;
                }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // The body is URL-decoded, so a form post shows up as plain "x=1" in the recorded
                // line.
                string request = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + WebUtility.UrlDecode(body);
                // The list is also read by the test thread through Seen, so both sides lock it.
                lock (Requests)
                {
                    Requests.Add(request);
                }
                byte[] answer = Encoding.UTF8.GetBytes(_answer(request));
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public string[] Seen()
        {
            lock (Requests)
            {
                return Requests.ToArray();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
