// Stand-in for the REST server the add-in talks to: a small HTTP/1.1 server on a TcpListener.
// One thread per client connection; requests on a connection are answered in order, so
// keep-alive and pipelined requests work. "Expect: 100-continue" gets an interim 100 answer.
// Every response carries an exact Content-Length (bodies are built in memory first).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RestServer
{
    class HttpRequest
    {
        public string Method;
        public string Target;   // path and query as sent
        public string Path;     // decoded path, without query
        public string Version;
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly List<KeyValuePair<string, string>> Query = new List<KeyValuePair<string, string>>();
        public string Body = "";

        public string Header(string name) => Headers.TryGetValue(name, out var v) ? v : null;

        /// <summary>First value of a query parameter (name compared exactly), or null when absent.</summary>
        public string Param(string name, bool ignoreCase = false)
        {
            foreach (var kv in Query)
                if (string.Equals(kv.Key, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                    return kv.Value;
            return null;
        }

        /// <summary>Form decoding as WebUtility.UrlEncode produces it: '+' is a space, %XX are UTF-8 bytes.</summary>
        public static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        public void SetTarget(string target)
        {
            Target = target;
            int q = target.IndexOf('?');
            Path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
            if (q < 0) return;
            foreach (var part in target.Substring(q + 1).Split('&'))
            {
                if (part.Length == 0) continue;
                int eq = part.IndexOf('=');
                string name = Decode(eq < 0 ? part : part.Substring(0, eq));
                string value = eq < 0 ? "" : Decode(part.Substring(eq + 1));
                Query.Add(new KeyValuePair<string, string>(name, value));
            }
        }
    }

    class HttpResponse
    {
        public int Status = 200;
        public string Body = "";
        public readonly List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

        public void AddHeader(string name, string value) => Headers.Add(new KeyValuePair<string, string>(name, value));

        public static string Reason(int status)
        {
            switch (status)
            {
                case 100: return "Continue";
                case 200: return "OK";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 411: return "Length Required";
                default: return "Internal Server Error";
            }
        }
    }

    class HttpServer
    {
        readonly TcpListener listener;
        readonly Func<HttpRequest, HttpResponse> handler;

        public HttpServer(IPAddress address, int port, Func<HttpRequest, HttpResponse> handler)
        {
            listener = new TcpListener(address, port);
            this.handler = handler;
        }

        public void Start() => listener.Start();

        public void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { continue; }
                var thread = new Thread(() => Serve(client)) { IsBackground = true };
                thread.Start();
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                client.NoDelay = true;
                client.ReceiveTimeout = 300000; // drop connections idle for 5 minutes
                using (client)
                using (var net = client.GetStream())
                {
                    var input = new BufferedStream(net);
                    while (true)
                    {
                        var request = ReadRequest(input, net, out bool badRequest);
                        if (request == null && !badRequest) return; // connection closed between requests
                        HttpResponse response;
                        if (badRequest)
                        {
                            response = new HttpResponse { Status = 400 };
                        }
                        else
                        {
                            try { response = handler(request); }
                            catch (Exception ex)
                            {
                                Log.Line("internal error: " + ex);
                                response = new HttpResponse { Status = 500 };
                            }
                        }
                        bool keepAlive = !badRequest && KeepAlive(request);
                        WriteResponse(net, response, keepAlive);
                        if (!keepAlive) return;
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        static bool KeepAlive(HttpRequest request)
        {
            string connection = request.Header("Connection") ?? "";
            if (connection.IndexOf("close", StringComparison.OrdinalIgnoreCase) >= 0) return false;
            if (request.Version == "HTTP/1.0") return connection.IndexOf("keep-alive", StringComparison.OrdinalIgnoreCase) >= 0;
            return true;
        }

        static HttpRequest ReadRequest(Stream input, Stream output, out bool badRequest)
        {
            badRequest = false;
            string line = ReadLine(input);
            while (line != null && line.Length == 0) line = ReadLine(input); // tolerate stray CRLF between requests
            if (line == null) return null;

            var parts = line.Split(' ');
            if (parts.Length != 3 || !parts[2].StartsWith("HTTP/")) { badRequest = true; return null; }
            var request = new HttpRequest { Method = parts[0], Version = parts[2] };
            request.SetTarget(parts[1]);

            while (true)
            {
                string header = ReadLine(input);
                if (header == null) throw new IOException("connection closed inside headers");
                if (header.Length == 0) break;
                int colon = header.IndexOf(':');
                if (colon <= 0) { badRequest = true; return null; }
                string name = header.Substring(0, colon).Trim();
                string value = header.Substring(colon + 1).Trim();
                request.Headers[name] = request.Headers.TryGetValue(name, out var old) ? old + "; " + value : value;
            }

            // Any Transfer-Encoding, chunked included, gets a 400 answer here, whereas HTTP/1.1
            // requires a server to accept chunked request bodies.
            if (request.Header("Transfer-Encoding") != null) { badRequest = true; return null; } // the client always sends Content-Length
            int length = 0;
            string cl = request.Header("Content-Length");
            if (cl != null && !int.TryParse(cl, out length)) { badRequest = true; return null; }
            if (length > 0)
            {
                if ((request.Header("Expect") ?? "").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                {
                    var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    output.Write(cont, 0, cont.Length);
                    output.Flush();
                }
                var body = new byte[length];
                int read = 0;
                while (read < length)
                {
                    int n = input.Read(body, read, length - read);
                    if (n <= 0) throw new IOException("connection closed inside body");
                    read += n;
                }
                request.Body = Encoding.UTF8.GetString(body);
            }
            return request;
        }

        /// <summary>Reads one header line (without CR LF); null at end of stream before any byte.</summary>
        static string ReadLine(Stream input)
        {
            var bytes = new List<byte>(128);
            while (true)
            {
                int b = input.ReadByte();
                if (b < 0) { if (bytes.Count == 0) return null; throw new IOException("connection closed inside a line"); }
                if (b == '\n') break;
                bytes.Add((byte)b);
                if (bytes.Count > 65536) throw new IOException("header line too long");
            }
            if (bytes.Count > 0 && bytes[bytes.Count - 1] == '\r') bytes.RemoveAt(bytes.Count - 1);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        /// <summary>
        /// The body is written for every method, HEAD included, whereas HTTP/1.1 sends no body in
        /// an answer to HEAD.
        /// </summary>
        static void WriteResponse(Stream output, HttpResponse response, bool keepAlive)
        {
            byte[] body = new UTF8Encoding(false).GetBytes(response.Body ?? "");
            var head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(response.Status).Append(' ').Append(HttpResponse.Reason(response.Status)).Append("\r\n");
            foreach (var h in response.Headers)
                head.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            head.Append("Content-Length: ").Append(body.Length).Append("\r\n");
            head.Append("Connection: ").Append(keepAlive ? "keep-alive" : "close").Append("\r\n\r\n");
            byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
            var all = new byte[headBytes.Length + body.Length];
            Buffer.BlockCopy(headBytes, 0, all, 0, headBytes.Length);
            Buffer.BlockCopy(body, 0, all, headBytes.Length, body.Length);
            output.Write(all, 0, all.Length);
            output.Flush();
        }
    }
}
