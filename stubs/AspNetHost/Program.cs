// AspNetHost: a stand-in for IIS, for development and tests only.
// It serves an ASP.NET (System.Web) application on http://127.0.0.1:<port>/ through the real
// System.Web pipeline (HttpRuntime.ProcessRequest), so Global.asax, Web.config, HTTP modules and
// handlers and Web API behave as they do under IIS. It was written because xsp4 does not work
// on the Mono we use. Not meant for production: no TLS, everything bound to loopback, and
// request and response bodies are held in memory.
//
// Usage: mono AspNetHost.exe [--root <appRoot>] [--port <port>]   (defaults: current dir, 58080)
// When ready it prints "Serving <url>", then runs until killed (Ctrl+C / SIGTERM).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Microsoft.Win32.SafeHandles;

namespace AspNetHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string root = Directory.GetCurrentDirectory();
            int port = 58080;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--root" && i + 1 < args.Length) root = args[++i];
                else if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port)) i++;
                else { Console.Error.WriteLine("usage: AspNetHost [--root <appRoot>] [--port <port>]"); return 2; }
            }
            root = Path.GetFullPath(root);
            if (!Directory.Exists(root)) { Console.Error.WriteLine("AspNetHost: no such directory: " + root); return 2; }

            // ASP.NET loads the Host type inside the application's AppDomain, which probes only bin/.
            CopySelfToBin(root);

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            Host host = StartHost(root, port, 1);
            if (host == null) return 1;
            Console.WriteLine("Serving http://127.0.0.1:" + port + "/");

            // ASP.NET recycles the application's AppDomain when bin/ or Web.config change; start a new one then.
            while (!stop.WaitOne(1000))
            {
                bool alive;
                try { alive = host.IsRunning(); } catch (Exception) { alive = false; }
                if (alive) continue;
                Console.Error.WriteLine("AspNetHost: application domain stopped, restarting");
                host = StartHost(root, port, 30) ?? host;
            }
            try { host.Stop(); } catch (Exception) { }
            return 0;
        }

        static Host StartHost(string root, int port, int attempts)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", root);
                    host.Start(port);
                    return host;
                }
                catch (Exception ex)
                {
                    if (attempt >= attempts) { Console.Error.WriteLine("AspNetHost: cannot start: " + ex); return null; }
                    Thread.Sleep(500); // e.g. the old domain still holds the port
                }
            }
        }

        static void CopySelfToBin(string root)
        {
            string self = typeof(Program).Assembly.Location;
            string bin = Path.Combine(root, "bin");
            string target = Path.Combine(bin, Path.GetFileName(self));
            if (string.Equals(Path.GetFullPath(self), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase)) return;
            Directory.CreateDirectory(bin);
            var src = new FileInfo(self);
            var dst = new FileInfo(target);
            if (!dst.Exists || dst.LastWriteTimeUtc < src.LastWriteTimeUtc || dst.Length != src.Length)
                File.Copy(self, target, true);
        }
    }

    // ASP.NET's default request validation leaves headers alone (the front end sends rich text in headers);
    // Mono's default checks them too, so the host puts ASP.NET's behaviour back.
    public sealed class HeaderTolerantValidator : System.Web.Util.RequestValidator
    {
        protected override bool IsValidRequestString(HttpContext context, string value, System.Web.Util.RequestValidationSource source, string key, out int failureIndex)
        {
            failureIndex = 0;
            return source == System.Web.Util.RequestValidationSource.Headers || base.IsValidRequestString(context, value, source, key, out failureIndex);
        }
    }

    // Lives in the application's AppDomain: owns the HttpListener and hands each request to ASP.NET.
    public sealed class Host : MarshalByRefObject, IRegisteredObject
    {
        HttpListener listener;

        public override object InitializeLifetimeService() { return null; } // never expire the remoting lease

        public void Start(int port)
        {
            var l = new HttpListener();
            l.Prefixes.Add("http://127.0.0.1:" + port + "/");
            l.Start();
            listener = l;
            int workers, io;
            ThreadPool.GetMinThreads(out workers, out io);
            ThreadPool.SetMinThreads(Math.Max(workers, 64), io); // handlers often block; don't queue behind them
            HostingEnvironment.RegisterObject(this);
            System.Web.Util.RequestValidator.Current = new HeaderTolerantValidator();
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Stop();
            new Thread(() => Listen(l)) { IsBackground = true, Name = "AspNetHost listener" }.Start();
        }

        public bool IsRunning() { return listener != null; }

        public void Stop()
        {
            HttpListener l = Interlocked.Exchange(ref listener, null);
            if (l != null) try { l.Close(); } catch (Exception) { }
        }

        void IRegisteredObject.Stop(bool immediate) { Stop(); HostingEnvironment.UnregisterObject(this); }

        static void Listen(HttpListener l)
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { if (l.IsListening) continue; return; } // a broken connection, or the listener was closed
                ThreadPool.QueueUserWorkItem(Serve, ctx);
            }
        }

        static void Serve(object state)
        {
            var ctx = (HttpListenerContext)state;
            WorkerRequest wr = null;
            try
            {
                wr = new WorkerRequest(ctx);
                HttpRuntime.ProcessRequest(wr); // the response is written when ASP.NET calls EndOfRequest
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("AspNetHost: " + ex);
                if (wr != null) wr.Fail(ex);
                else try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch (Exception) { }
            }
        }
    }

    // Translates between HttpListener and ASP.NET. The app is always at virtual path "/".
    sealed class WorkerRequest : SimpleWorkerRequest
    {
        readonly HttpListenerContext ctx;
        readonly HttpListenerRequest req;
        readonly string appPath, path, query;
        readonly byte[] body;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        readonly MemoryStream output = new MemoryStream();
        int status = 200, finished;
        string statusText = "OK";

        public WorkerRequest(HttpListenerContext ctx) : base(PathOf(ctx).TrimStart('/'), QueryOf(ctx), TextWriter.Null)
        {
            this.ctx = ctx;
            req = ctx.Request;
            appPath = HttpRuntime.AppDomainAppPath;
            path = PathOf(ctx);
            query = QueryOf(ctx);
            var buffer = new MemoryStream();
            if (req.HasEntityBody) req.InputStream.CopyTo(buffer);
            body = buffer.ToArray();
        }

        static string PathOf(HttpListenerContext c) { return Uri.UnescapeDataString(c.Request.Url.AbsolutePath); }

        static string QueryOf(HttpListenerContext c)
        {
            string raw = c.Request.RawUrl ?? "";
            int q = raw.IndexOf('?');
            return q < 0 ? "" : raw.Substring(q + 1);
        }

        // --- request ---
        public override string GetHttpVerbName() { return req.HttpMethod; }
        public override string GetHttpVersion() { return "HTTP/" + req.ProtocolVersion; }
        public override string GetRawUrl() { return req.RawUrl; }
        public override string GetUriPath() { return path; }
        public override string GetFilePath() { return path; } // no page handlers (.aspx) here, so no path info
        public override string GetPathInfo() { return ""; }
        public override string GetQueryString() { return query; }
        public override byte[] GetQueryStringRawBytes() { return Encoding.UTF8.GetBytes(query); }
        public override string GetAppPath() { return "/"; }
        public override string GetAppPathTranslated() { return appPath; }
        public override string GetFilePathTranslated() { return MapPath(path); }
        public override string MapPath(string virtualPath)
        {
            string rel = (virtualPath ?? "").TrimStart('/', '~').Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(appPath, rel);
        }
        public override string GetRemoteAddress() { return req.RemoteEndPoint.Address.ToString(); }
        public override string GetRemoteName() { return GetRemoteAddress(); }
        public override int GetRemotePort() { return req.RemoteEndPoint.Port; }
        public override string GetLocalAddress() { return req.LocalEndPoint.Address.ToString(); }
        public override int GetLocalPort() { return req.LocalEndPoint.Port; }
        public override string GetServerName() { return req.Url.Host; }
        public override bool IsSecure() { return false; }
        public override string GetServerVariable(string name)
        {
            if (name == "HTTPS") return "off";
            if (name == "SERVER_SOFTWARE") return "AspNetHost";
            return base.GetServerVariable(name);
        }

        public override string GetKnownRequestHeader(int index)
        {
            if (index == HeaderContentLength && body.Length > 0) return body.Length.ToString(); // also for chunked bodies
            return req.Headers[GetKnownRequestHeaderName(index)];
        }
        public override string GetUnknownRequestHeader(string name) { return req.Headers[name]; }
        public override string[][] GetUnknownRequestHeaders()
        {
            var list = new List<string[]>();
            foreach (string name in req.Headers.AllKeys)
                if (GetKnownRequestHeaderIndex(name) < 0) list.Add(new[] { name, req.Headers[name] });
            return list.ToArray();
        }

        // The whole body was read up front, so it is all "preloaded".
        public override byte[] GetPreloadedEntityBody() { return body; }
        public override int GetPreloadedEntityBody(byte[] buffer, int offset)
        {
            Buffer.BlockCopy(body, 0, buffer, offset, body.Length);
            return body.Length;
        }
        public override int GetPreloadedEntityBodyLength() { return body.Length; }
        public override int GetTotalEntityBodyLength() { return body.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        /// <summary>
        /// Returns 0 because the constructor has already copied the whole body into memory. IIS
        /// instead reads whatever lies past the preloaded part from the connection on demand, so
        /// here a large upload is held in full before ASP.NET starts on it.
        /// </summary>
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }
        public override int ReadEntityBody(byte[] buffer, int offset, int size) { return 0; }

        // --- response (buffered; written to the listener in EndOfRequest) ---
        public override void SendStatus(int statusCode, string statusDescription) { status = statusCode; statusText = statusDescription; }
        public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }
        public override void SendUnknownResponseHeader(string name, string value) { headers.Add(new KeyValuePair<string, string>(name, value)); }
        /// <summary>
        /// Always false, as nothing reaches the client before Finish; under IIS the headers count
        /// as sent once the response has first been flushed.
        /// </summary>
        public override bool HeadersSent() { return false; }
        public override void SendResponseFromMemory(byte[] data, int length) { if (length > 0) output.Write(data, 0, length); }
        public override void SendResponseFromMemory(IntPtr data, int length)
        {
            if (length <= 0) return;
            var bytes = new byte[length];
            Marshal.Copy(data, bytes, 0, length);
            output.Write(bytes, 0, length);
        }
        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) CopyFrom(fs, offset, length);
        }
        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            using (var fs = new FileStream(new SafeFileHandle(handle, false), FileAccess.Read)) CopyFrom(fs, offset, length);
        }
        void CopyFrom(FileStream fs, long offset, long length)
        {
            if (length < 0) length = fs.Length - offset;
            fs.Seek(offset, SeekOrigin.Begin);
            var buf = new byte[81920];
            for (int n; length > 0 && (n = fs.Read(buf, 0, (int)Math.Min(buf.Length, length))) > 0; length -= n) output.Write(buf, 0, n);
        }
        /// <summary>
        /// Does nothing here. Under IIS, each flush sends the buffered output on to the client, but
        /// here the whole response waits in output until EndOfRequest, so Response.Flush and
        /// streamed output reach the client only at the end.
        /// </summary>
        public override void FlushResponse(bool finalFlush) { }
        public override void EndOfRequest() { Finish(); }

        public void Fail(Exception ex)
        {
            if (finished != 0) return;
            status = 500; statusText = "Internal Server Error";
            headers.Clear(); output.SetLength(0);
            headers.Add(new KeyValuePair<string, string>("Content-Type", "text/plain; charset=utf-8"));
            byte[] text = Encoding.UTF8.GetBytes(ex.ToString());
            output.Write(text, 0, text.Length);
            Finish();
        }

        void Finish()
        {
            if (Interlocked.Exchange(ref finished, 1) != 0) return;
            HttpListenerResponse res = ctx.Response;
            try
            {
                res.StatusCode = status;
                if (!string.IsNullOrEmpty(statusText)) res.StatusDescription = statusText;
                foreach (var h in headers)
                {
                    switch (h.Key.ToLowerInvariant())
                    {
                        // Framing and connection headers are HttpListener's business: the body is complete,
                        // so the connection can always be kept alive.
                        case "content-length": case "transfer-encoding": case "connection": case "keep-alive": case "date": case "server": break;
                        case "content-type": res.ContentType = h.Value; break;
                        default: res.Headers.Add(h.Key, h.Value); break;
                    }
                }
                byte[] data = status == 204 || status == 304 || status < 200 ? new byte[0] : output.ToArray();
                res.ContentLength64 = data.Length;
                if (req.HttpMethod != "HEAD") res.OutputStream.Write(data, 0, data.Length);
                res.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("AspNetHost: cannot send response for " + req.RawUrl + ": " + ex.Message);
                try { res.Abort(); } catch (Exception) { }
            }
        }
    }
}
