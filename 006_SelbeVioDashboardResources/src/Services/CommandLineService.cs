using System;
using System.Runtime.InteropServices;

namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Writes the command-line mode's messages to the console the program was started from. The
    /// program is a windowed application with no console of its own, so the parent's console is
    /// attached before the first write.
    /// </summary>
    public class CommandLineService
    {
        private const int ATTACH_PARENT_PROCESS = -1;

        private bool attached;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int dwProcessId);

        /// <summary>
        /// Writes the text and ends the line.
        /// </summary>
        public void WriteToCommandLineAddedNewLine(string text)
        {
            Attach();
            Console.WriteLine(text);
        }

        /// <summary>
        /// Writes the text and leaves the line open, so the next write continues it.
        /// </summary>
        public void WriteToCommandLineWaitForAppend(string text)
        {
            Attach();
            Console.Write(text);
        }

        private void Attach()
        {
            if (!attached && OperatingSystem.IsWindows())
            {
                AttachConsole(ATTACH_PARENT_PROCESS);
            }

            attached = true;
        }
    }
}
