/*
 * Helpers for file input and output: asynchronous text writing, reading and copying, JSON save and
 * load that report failures as Result values instead of throwing, and a lookup of the program
 * associated with a file through the Windows shell. The methods share no state. Each stream is
 * opened and closed within a single call.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvriLix.Core.Functional;
using EvriLix.SystemBase;
using static System.String;
using static EvriLix.Core.Extensions.StringExtensions;
using static EvriLix.SystemBase.IO;

namespace EvriLix.Core.Extensions
{
    public static class FileExtensions
    {
        /// <summary>
        /// Native shell lookup. The second overload wraps it and ignores the returned code.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern long FindExecutable(string lpFile, string lpDirectory, StringBuilder lpResult);

        public static async Task WriteAllTextAsync(string file, string text, CancellationToken token = default(CancellationToken))
        {
            // A bare file name gives an empty directory, so the creation step below is skipped and
            // the file goes to the current directory.
            var directory = Path.GetDirectoryName(file);
            
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            using (var source = text.ToStream())
            using (var target = File.Create(file))
            {
                await source.CopyToAsync(target, 4096, token);
            }
        }

        public static async Task<string> ReadAllTextAsync(string file)
        {
            using (var target = new StreamReader(File.OpenRead(file)))
            {
                return await target.ReadToEndAsync();
            }
        }

        public static async Task CopyAsync(string source, string target, CancellationToken token = default(CancellationToken))
        {
            using (var sourceStream = File.OpenRead(source))
            using (var targetStream = File.Create(target))
            {
                // Copies with a 16384-byte buffer (4096 * 4), and the token can stop it part way.
                await sourceStream.CopyToAsync(targetStream, 4096 * 4, token);
            }
        }

        public static Result WriteToJsonFile <T>(T obj, string path)
        {
            // Any serialization or IO exception becomes a failed Result, so callers check the
            // Result rather than catching.
            try
            {
                using (var file = File.CreateText(path))
                {
                    var serializer = new JsonSerializer();
                    serializer.Serialize(file, obj);
                }

                return Result.Ok();
            }
            catch (System.Exception ex)
            {
                return Result.Fail(ex);
            }
        }

        public static Result<T> ReadFromJsonFile<T>(string path)
        {
            try
            {
                // Throwing here lets the shared catch turn a missing file into a failed Result
                // like every other error.
                if (!File.Exists(path))
                {
                    throw new System.Exception("File does not exist.");
                }

                var json = ReadAllText(path);
                // JSON text of "null" deserializes to default(T) and still returns a successful
                // Result.
                var data = JsonConvert.DeserializeObject<T>(json);

                return Result.Ok(data);
            }
            catch (System.Exception ex)
            {
                return Result.Fail<T>(ex);
            }
        }

        public static string FindExecutable(string path)
        {
            // The shell writes the associated executable path into this 1024-character buffer, and
            // an unwritten buffer yields an empty string.
            var sbOut = new StringBuilder(1024);
            FindExecutable(path, Empty, sbOut);
            return sbOut.ToString();
        }
    }
}
