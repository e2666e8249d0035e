// Stand-in for Facebook's profile picture service: a loopback HTTP server answering /ID/picture?width=W&height=H
// with a blank PNG of that size (pictures are art: blank placeholders).
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Facebook
{
    public class PictureServer
    {
        HttpListener listener;
        Thread thread;

        public string Start()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "FacebookPictures" };
            thread.Start();
            return url;
        }

        public void Stop()
        {
            listener.Close();
            thread.Join();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    string[] path = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
                    // Only the path ID/picture is answered, and the ID is never looked up, so
                    // every ID gets the same blank picture, whereas Facebook returns that user's
                    // own profile photo.
                    byte[] png = path.Length == 2 && path[1] == "picture" ? Png(Size(ctx.Request.QueryString["width"]), Size(ctx.Request.QueryString["height"])) : null;
                    ctx.Response.StatusCode = png == null ? 404 : 200;
                    ctx.Response.ContentType = "image/png";
                    ctx.Response.OutputStream.Write(png ?? new byte[0], 0, png?.Length ?? 0);
                    ctx.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        static int Size(string text)
        {
            int size;
            return int.TryParse(text, out size) && size > 0 && size <= 1024 ? size : 50;
        }

        // A white RGB picture.
        static byte[] Png(int width, int height)
        {
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            {
                byte[] row = new byte[1 + width * 3];
                Array.Fill(row, (byte)255, 1, width * 3);
                for (int y = 0; y < height; y++)
                {
                    z.Write(row, 0, row.Length);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", new byte[] { (byte)(width >> 24), (byte)(width >> 16), (byte)(width >> 8), (byte)width, (byte)(height >> 24), (byte)(height >> 16), (byte)(height >> 8), (byte)height, 8, 2, 0, 0, 0 });
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] body = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
            data.CopyTo(body, 4);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
                }
            }
            crc = ~crc;
            png.Write(new byte[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length }, 0, 4);
            png.Write(body, 0, body.Length);
            png.Write(new byte[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }, 0, 4);
        }
    }
}
