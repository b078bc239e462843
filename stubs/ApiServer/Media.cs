// Stand-in for the app's content API and support-desk servers: the media and image files, generated small.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.Http;

namespace CyleRia.ApiServer
{
    /// <summary>
    /// Serves /media/... (the files the data points at; thumbnails under /media/Protected/) and
    /// /api-images/... with HTTP Range support. Bytes are made from the path, so they are the same
    /// on every run.
    /// </summary>
    internal static class Media
    {
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        private static readonly ConcurrentDictionary<string, byte[]> Cache = new ConcurrentDictionary<string, byte[]>();

        public static IResult Serve(ApiStore store, string path, bool imagesOnly)
        {
            path = (path ?? string.Empty).TrimStart('/');
            // Stream addresses reach us with the app's "(format=m3u8-aapl)" suffix.
            var suffix = path.IndexOf("(format=", StringComparison.Ordinal);
            if (suffix >= 0)
            {
                path = path.Substring(0, suffix);
            }
            var ext = Path.GetExtension(path).ToLowerInvariant();
            var isImage = ext == ".png" || ext == ".jpg" || ext == ".jpeg";
            // Every image under /api-images/, or under Protected/ on /media/, gets the same fixed
            // PNG whatever its name, where a content server would return the picture the path
            // names.
            if (isImage && (imagesOnly || path.StartsWith("Protected/", StringComparison.Ordinal)))
            {
                return Results.Bytes(Png, "image/png", enableRangeProcessing: true);
            }
            if (imagesOnly || !store.MediaPaths.Contains(path))
            {
                return Results.Text("No such file", "text/plain", Encoding.UTF8, 404);
            }
            var bytes = Cache.GetOrAdd(path, Make);
            return Results.Bytes(bytes, ContentType(ext), enableRangeProcessing: true);
        }

        private static string ContentType(string ext) => ext switch
        {
            ".mp4" => "video/mp4",
            ".mp3" => "audio/mpeg",
            ".pdf" => "application/pdf",
            ".html" => "text/html; charset=utf-8",
            _ => "application/octet-stream"
        };

        private static byte[] Make(string path)
        {
            var ext = Path.GetExtension(path).ToLowerInvariant();
            var name = Path.GetFileNameWithoutExtension(path);
            if (ext == ".pdf")
            {
                return Pdf("Guide: " + name);
            }
            if (ext == ".html")
            {
                return Encoding.UTF8.GetBytes($"<!DOCTYPE html><html><head><title>{name}</title></head><body><h1>{name}</h1><p>Day by day guide.</p></body></html>");
            }
            // Video 192 KiB, audio 96 KiB: small, yet several read buffers and Range requests long.
            var bytes = new byte[ext == ".mp4" ? 192 * 1024 : 96 * 1024];
            // The body is seeded noise rather than encoded video or audio, so the app can fetch it
            // and make Range requests against it, but a player could not decode it.
            new Random(StableHash(path)).NextBytes(bytes);
            return bytes;
        }

        private static int StableHash(string text)
        {
            unchecked
            {
                var hash = (int)2166136261;
                foreach (var ch in text)
                {
                    hash = (hash ^ ch) * 16777619;
                }
                return hash;
            }
        }

        /// <summary>A one-page PDF that shows the given line.</summary>
        private static byte[] Pdf(string line)
        {
            var text = line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var content = $"BT /F1 24 Tf 72 700 Td ({text}) Tj ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {Encoding.ASCII.GetByteCount(content)} >>\nstream\n{content}\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var sb = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objects.Length];
            for (var i = 0; i < objects.Length; i++)
            {
                offsets[i] = Encoding.ASCII.GetByteCount(sb.ToString());
                sb.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = Encoding.ASCII.GetByteCount(sb.ToString());
            sb.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                sb.Append($"{offset:D10} 00000 n \n");
            }
            sb.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(sb.ToString());
        }
    }
}
