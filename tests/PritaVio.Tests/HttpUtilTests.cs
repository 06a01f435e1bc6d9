/*
 * Each test gets its own HttpListener on a free loopback port, served on a background thread until
 * Dispose closes it. The tests then check that Get and PostJson return the body as text, that
 * Download both returns the bytes and appends them to an existing file while reporting its size,
 * and that an error status surfaces as a WebException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PritaVio.Config.Utils;
using Xunit;

namespace PritaVio.Tests
{
    /// <summary>
    /// Runs HttpUtil against a small HttpListener on 127.0.0.1: /text answers "hello", /echo sends
    /// back the request's content type and body, /file answers 3000 bytes, anything else is a 500.
    /// </summary>
    public class HttpUtilTests : IDisposable
    {
        /// <summary>
        /// Byte i holds i mod 256, since the cast drops the high bits, so the 3000 bytes run
        /// through all values several times and a misordered chunk would show.
        /// </summary>
        static readonly byte[] FileBytes = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
        readonly HttpListener listener = new HttpListener();
        readonly string url;

        public HttpUtilTests()
        {
            // Binding port 0 lets the OS pick a free port; the probe is stopped again so that
            // HttpListener can claim the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            // HttpListener only accepts prefixes ending in '/', which url does.
            listener.Prefixes.Add(url);
            listener.Start();
            // The thread is a background one, so a GetContext call still blocked at the end does
            // not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    // Blocks until a request comes; once Dispose closes the listener this throws,
                    // and the catches below end the loop.
                    var context = listener.GetContext();
                    byte[] body;
                    switch (context.Request.Url.AbsolutePath)
                    {
                        case "/text": body = Encoding.UTF8.GetBytes("hello"); break;
                        case "/echo":
                            var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                            body = Encoding.UTF8.GetBytes(context.Request.ContentType + "|" + reader.ReadToEnd());
                            break;
                        case "/file": body = FileBytes; break;
                        // Unknown paths get status 500 with an empty body, which is what the
                        // WebException test relies on.
                        default: context.Response.StatusCode = 500; body = new byte[0]; break;
                    }
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    // Close ends the response, so the client receives the whole body.
                    context.Response.Close();
                }
            }
            catch (HttpListenerException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            listener.Close();
        }

        [Fact]
        public void Get_ReturnsTheBody()
        {
            Assert.Equal("hello", HttpUtil.Get(url + "text"));
        }

        [Fact]
        public void PostJson_SendsTheObjectAsUtf8Json()
        {
            var answer = HttpUtil.PostJson(url + "echo", new { u_name = "用户", code = 42 });

            // The echo shows that PostJson sends a JSON content type with a UTF-8 charset and
            // serialises the anonymous object compactly, leaving the Chinese text unescaped.
            Assert.Equal("application/json; charset=utf-8|{\"u_name\":\"用户\",\"code\":42}", answer);
        }

        [Fact]
        public void Download_AppendsToTheFile_AndReportsItsSize()
        {
            var file = Path.GetTempFileName();
            try
            {
                // Ten bytes are already in the file, and the download must add after them: 10 +
                // 3000 = 3010 bytes in all.
                File.WriteAllBytes(file, new byte[10]);
                var sizes = new List<long>();

                HttpUtil.Download(file, url + "file", size => sizes.Add(size));

                Assert.Equal(3010, new FileInfo(file).Length);
                Assert.Equal(FileBytes, File.ReadAllBytes(file).Skip(10));
                // The callback gets the running file size, so its last value is the full length,
                // including the ten earlier bytes.
                Assert.Equal(3010, sizes.Last());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Download_ReturnsTheBytes()
        {
            Assert.Equal(FileBytes, HttpUtil.Download(url + "file"));
        }

        [Fact]
        public void AnErrorStatus_SurfacesAsWebException()
        {
            var ex = Assert.Throws<WebException>(() => HttpUtil.Get(url + "missing"));
            // ProtocolError is the status WebRequest gives when the server answers with an error
            // code, here the 500.
            Assert.Equal(WebExceptionStatus.ProtocolError, ex.Status);
        }
    }
}
