// Stand-in for IronPdf, a commercial library that no package registry serves here: this file is
// the helper through which the stand-ins do their work with Debian's poppler-utils, img2pdf and
// tesseract-ocr.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

[assembly: InternalsVisibleTo("IronOcr")]

namespace IronPdf
{
    internal static class Command
    {
        /// <summary>
        /// Runs a program and returns what it wrote to standard output; an IOException when it
        /// cannot start or exits with an error.
        /// </summary>
        internal static string Run(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                CreateNoWindow = true
            };

            try
            {
                using (var process = Process.Start(startInfo))
                {
                    var error = process.StandardError.ReadToEndAsync();
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new IOException(fileName + ": " + error.Result.Trim());
                    }

                    return output;
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                throw new IOException(fileName + ": " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs an operation in a new empty folder for its files, and removes the folder after.
        /// </summary>
        internal static T InFolder<T>(Func<string, T> operation)
        {
            var folder = Path.Combine(Path.GetTempPath(), "ironstub-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                return operation(folder);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        internal static string Quote(string path)
        {
            return "\"" + path + "\"";
        }
    }
}
