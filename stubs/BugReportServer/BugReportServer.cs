// Stand-in for the bug-report server (bugreporter/bugs2.php) that the reporter posts its form to.
// It listens on 127.0.0.1; the reporter reaches it through http_proxy=http://127.0.0.1:PORT.
// Usage: BugReportServer.exe PORT [FOLDER]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BugReportServer
{
    public static class Server
    {
        static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + args[0]);
            Run(listener, args.Length > 1 ? args[1] : null);
        }

        /// <summary>Answers one request at a time until the listener is stopped.</summary>
        public static void Run(TcpListener listener, string folder)
        {
            if (folder != null)
                Directory.CreateDirectory(folder);
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; } // the listener was stopped
                using (client)
                {
                    try { Serve(client.GetStream(), folder); }
                    catch (Exception e) { Console.Error.WriteLine("Bad request: " + e.Message); }
                }
            }
        }

        static void Serve(Stream stream, string folder)
        {
            // Request line and headers; the request line may carry an absolute URI (proxy form).
            int length = 0;
            for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                    continue;
                string name = line.Substring(0, colon).Trim().ToLowerInvariant();
                string value = line.Substring(colon + 1).Trim().ToLowerInvariant();
                if (name == "content-length")
                    length = int.Parse(value);
                else if (name == "expect" && value == "100-continue")
                    Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            }

            byte[] body = new byte[length];
            for (int read = 0, n; read < length; read += n)
                if ((n = stream.Read(body, read, length - read)) == 0)
                    throw new EndOfStreamException();

            // application/x-www-form-urlencoded: name=value&name=value
            foreach (string pair in Encoding.ASCII.GetString(body).Split('&'))
            {
                if (pair == "")
                    continue;
                int eq = pair.IndexOf('=');
                string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
                Console.WriteLine(name + "=" + value);
                if (folder != null)
                    File.WriteAllText(Path.Combine(folder, Path.GetFileName(name)), value);
            }
            Console.Out.Flush();
            Write(stream, "HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
        }

        static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0)
                    throw new EndOfStreamException();
                if (b != '\r')
                    line.Append((char)b);
            }
            return line.ToString();
        }

        static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
