/*
 * Opens a URL in a browser and keeps the Process behind the window so that Dispose can close it.
 * Chrome in the 32-bit Program Files folder is preferred and launched with /new-window. Otherwise
 * the command registered for HTTPS is used. Chrome's launcher may exit soon after handing off, so
 * the code then looks for Chrome windows whose tab strip holds a single "New Tab". It adopts one
 * that is not in the set from the earlier call and marks it for closing. Dispose closes the window
 * only when that mark is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Automation;
using Microsoft.Win32;
using WeldeRia.MK.Ocr.Proxy.MK;

namespace WeldeRia.MK.Ocr.Proxy.Generic.Browser
{
    public class BrowserProcess : IDisposable
    {
        /// <summary>
        /// True only when a new Chrome window was identified. Started non-Chrome browsers and
        /// fallback Chrome processes are left open.
        /// </summary>
        private bool closeProcessAfter;

        public Process Process { get; private set; }

        public bool OpenBrowser(string url)
        {
            string browser = string.Empty;
            var chromePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Google\Chrome\Application\chrome.exe";
            if (File.Exists(chromePath))
            {
                browser = chromePath;
                // Chrome takes the switch and the URL together as one argument string.
                url = "/new-window " + url;
            }
            if (string.IsNullOrEmpty(browser))
            {
                browser = GetDefaultBrowser();
            }
            if (string.IsNullOrEmpty(browser))
            {
                return false;
            }
            // Non-Chrome browsers keep the started process, and closeProcessAfter stays false.
            if (browser != chromePath)
            {
                this.Process = Process.Start(browser, url);
                return this.Process != null;
            }
            var existingChromeProcesses = this.GetChromeProcesses("New Tab");
            var process = Process.Start(browser, url);
            // The launcher gets up to 5 seconds. If it is still running after that, it is kept as
            // the browser process.
            process.WaitForExit(5000);
            if (process.HasExited)
            {
                var newProcesses = this.GetChromeProcesses("New Tab").Except(existingChromeProcesses).ToList();
                if (newProcesses.Count > 0)
                {
                    this.closeProcessAfter = true;
                    process = newProcesses.FirstOrDefault();
                }
                else
                {
                    // No new single-tab window was found, so the first Chrome process with a main
                    // window is used and left open on Dispose.
                    this.closeProcessAfter = false;
                    process = GetChromeProcess();
                }
            }
            this.Process = process;
            return process != null;
        }

        /// <summary>
        /// Returns null when the HTTPS command key is missing. When the command has arguments after
        /// the executable, it is cut just after the last ".exe". For example, "C:\b\x.exe" -- "%1"
        /// is lower-cased and trimmed to c:\b\x.exe" -- "%1, which then becomes c:\b\x.exe.
        /// </summary>
        private string GetDefaultBrowser()
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"HTTPS\shell\open\command"))
            {
                if (key != null)
                {
                    string result = key.GetValue(null).ToString().ToLower().Trim('"');
                    if (!result.EndsWith("exe"))
                        result = result.Substring(0, result.LastIndexOf(".exe", StringComparison.InvariantCultureIgnoreCase) + 4);

                    return result;
                }
                return null;
            }
        }

        /// <summary>
        /// Lazy: the UI Automation queries run only when the result is enumerated. A process is
        /// yielded when its main window has a descendant named name whose parent holds exactly one
        /// tab item.
        /// </summary>
        private IEnumerable<Process> GetChromeProcesses(string name)
        {
            var chromeProcesses = Process.GetProcessesByName("chrome").Where(o => o.MainWindowHandle != IntPtr.Zero);

            foreach (var process in chromeProcesses)
            {
                var parent = AutomationElement.FromHandle(process.MainWindowHandle);
                var child = parent.FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.NameProperty, name));
                if (child != null)
                {
                    var count = TreeWalker.ControlViewWalker.GetParent(child).FindAll(TreeScope.Children, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.TabItem)).Count;
                    if (count == 1)
                    {
                        yield return process;
                    }
                }
            }
        }

        private Process GetChromeProcess()
        {
            return Process.GetProcessesByName("chrome").Where(o => o.MainWindowHandle != IntPtr.Zero).FirstOrDefault();
        }

        /// <summary>
        /// Tries NativeMethods.CloseWindow first, waits 5 seconds, then kills the process. Any
        /// exception, for example from a process that is already gone, is swallowed.
        /// </summary>
        private void CloseBrowser(Process process)
        {
            try
            {
                if (!process.HasExited)
                {
                    NativeMethods.CloseWindow(process.MainWindowHandle);
                    if (!process.WaitForExit(5000)) //some threshold 
                    {
                        process.Kill(); //kill gracelessly
                    }
                }
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            if (this.closeProcessAfter)
            {
                this.CloseBrowser(this.Process);
            }
        }
    }
}
