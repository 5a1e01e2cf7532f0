using System;
using System.Runtime.InteropServices;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Dashboard.Resources.Services;

namespace SelbeVio.Dashboard.Core.Helpers
{
    /// <summary>
    /// Writes the messages of a command line run (-CL) to the console the program was started
    /// from. Callers decide what to write for -quiet and -verbose.
    /// </summary>
    public class CommandLineService
    {
        private const int ATTACH_PARENT_PROCESS = -1;

        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(int dwProcessId);

        private readonly object sync = new object();

        /// <summary>
        /// True while the last line written waits for more text on the same line.
        /// </summary>
        private bool waitingForAppend;

        public CommandLineService()
        {
            // The program is a windowed one, so it has no console of its own; it writes to the
            // console of the process that started it.
            if (OperatingSystem.IsWindows())
                AttachConsole(ATTACH_PARENT_PROCESS);
        }

        /// <summary>
        /// Writes the message and ends the line.
        /// </summary>
        public void WriteToCommandLineAddedNewLine(string message)
        {
            lock (sync)
            {
                Console.Out.WriteLine(message);
                waitingForAppend = false;
            }
        }

        /// <summary>
        /// Writes the message and leaves the line open, so the next message continues it.
        /// </summary>
        public void WriteToCommandLineWaitForAppend(string message)
        {
            lock (sync)
            {
                Console.Out.Write(message);
                Console.Out.Flush();
                waitingForAppend = true;
            }
        }

        /// <summary>
        /// Writes the text of every progress update that differs from the one before, and the
        /// message of an error that ends the updates.
        /// </summary>
        public IDisposable WriteMessagesToCommandLineFromUpdateProgressObs(IObservable<UpdateProgress> progressObservable)
        {
            string last = null;
            return progressObservable.Subscribe(
                p =>
                {
                    if (!string.IsNullOrEmpty(p?.Text) && p.Text != last)
                    {
                        last = p.Text;
                        WriteLineOnOwnLine(p.Text);
                    }
                },
                e => WriteLineOnOwnLine(e.Message));
        }

        private void WriteLineOnOwnLine(string message)
        {
            lock (sync)
            {
                if (waitingForAppend)
                    Console.Out.WriteLine();
                Console.Out.WriteLine(message);
                waitingForAppend = false;
            }
        }
    }
}
