using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Google.Protobuf;
using Melranex.Communication.Ipc.Utilities;

namespace Melranex.Communication.Ipc.Internal
{
    /// <summary>
    /// Conversions between the routed messages' protobuf fields and the plain values the router
    /// works with.
    /// </summary>
    internal static class GrpcExtensions
    {
        public static ByteString ToGrpcBytes(this string text)
        {
            return ByteString.CopyFrom(text ?? string.Empty, Encoding.UTF8);
        }

        public static ByteString BytesToGrpcBytes(this byte[] bytes)
        {
            return bytes == null ? null : ByteString.CopyFrom(bytes);
        }

        /// <summary>
        /// "Key=Value" headers as a dictionary; a header without '=' is skipped, and a repeated key
        /// keeps its last value.
        /// </summary>
        public static Dictionary<string, string> GetHeadersAsDict(this string[] headers)
        {
            var result = new Dictionary<string, string>();
            foreach (var header in headers)
            {
                if (HeadersHelper.TrySplitHeader(header, out var key, out var value))
                {
                    result[key] = value;
                }
            }

            return result;
        }

        public static byte[] Compress(this byte[] bytes)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionLevel.Fastest))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }

                return output.ToArray();
            }
        }

        public static byte[] Decompress(this byte[] bytes)
        {
            using (var input = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }

        public static Task<T> AsTask<T>(this T value)
        {
            return Task.FromResult(value);
        }
    }
}
