// Stands in for the Android phone's screen and log as this host shows them: one writer for everything the host prints.
using System;
using System.IO;

namespace CyleRia.AndroidHost
{
    /// <summary>
    /// Writes whole lines to the host's output, one at a time from any thread.
    /// </summary>
    public sealed class PhoneConsole
    {
        private readonly object _gate = new object();

        public PhoneConsole(TextWriter output)
        {
            Output = output ?? Console.Out;
        }

        public TextWriter Output { get; }

        public void WriteLine(string line)
        {
            lock (_gate)
            {
                Output.WriteLine(line);
                Output.Flush();
            }
        }
    }
}
