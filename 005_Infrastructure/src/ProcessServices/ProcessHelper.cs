/*
 * IProcessHelper over System.Diagnostics.Process: each member forwards to one process object.
 */
using System;
using System.Diagnostics;

namespace Infrastructure.ProcessServices
{
    public class ProcessHelper : IProcessHelper
    {
        /// <summary>
        /// There is one Process per helper, created with it. StartInfo must be set before Start,
        /// and Exited is only raised when EnableRaisingEvents is true.
        /// </summary>
        private readonly Process process = new Process();

        public bool EnableRaisingEvents
        {
            get => process.EnableRaisingEvents;
            set => process.EnableRaisingEvents = value;
        }

        public ProcessStartInfo StartInfo
        {
            get => process.StartInfo;
            set => process.StartInfo = value;
        }

        public event EventHandler Exited
        {
            add => process.Exited += value;
            remove => process.Exited -= value;
        }

        public void Close() => process.Close();

        /// <summary>
        /// Returns true when a new process was started.
        /// </summary>
        public bool Start() => process.Start();

        /// <summary>
        /// Waits up to idleTime milliseconds for the started process to reach an idle message loop.
        /// </summary>
        public bool WaitForInputIdle(int idleTime) => process.WaitForInputIdle(idleTime);
    }
}
