/*
 * Describes a wrapper shaped like System.Diagnostics.Process, exposing start settings, the exit
 * event and a few lifecycle calls. For an implementation that forwards to Process, the order of
 * calls matters: StartInfo must be set before Start, and EnableRaisingEvents must be true before
 * Exited will fire. After start, callers may wait with WaitForInputIdle or for Exited, and Close
 * releases the wrapper's resources without ending the process.
 */
using System;
using System.Diagnostics;

namespace Infrastructure.ProcessServices
{
    /// <summary>
    /// With Process underneath, Exited runs on a thread-pool thread unless a SynchronizingObject is
    /// set, so WPF handlers must switch to the dispatcher before touching controls.
    /// WaitForInputIdle throws InvalidOperationException for a process that has no message loop.
    /// </summary>
    public interface IProcessHelper
    {
        //
        // Zusammenfassung:
        //     Gets or sets whether the System.Diagnostics.Process.Exited event should be raised
        //     when the process terminates.
        //
        // Rückgabewerte:
        //     true if the System.Diagnostics.Process.Exited event should be raised when the
        //     associated process is terminated (through either an exit or a call to Kill);
        //     otherwise false. The default is false.
        bool EnableRaisingEvents { get; set; }
        //
        // Zusammenfassung:
        //     Gets or sets the properties to pass to the System.Diagnostics.Process.Start()
        //     method of the System.Diagnostics.Process.
        //
        // Rückgabewerte:
        //     The System.Diagnostics.ProcessStartInfo that represents the data with which
        //     to start the process. These arguments include the name of the process to start
        //     and the set of command-line arguments to pass to the application when it starts.
        //
        // Ausnahmen:
        //   T:System.ArgumentNullException:
        //     The value that specifies the System.Diagnostics.Process.StartInfo is null.
        ProcessStartInfo StartInfo { get; set; }

        //
        // Zusammenfassung:
        //     Occurs when a process exits.
        event EventHandler Exited;

        //
        // Zusammenfassung:
        //     Frees all memory allocated by the System.Diagnostics.Process class.
        void Close();
        //
        // Zusammenfassung:
        //     Starts (or reuses) the process resource that is specified by the System.Diagnostics.Process.StartInfo
        //     property of this System.Diagnostics.Process component and associates it with
        //     the component.
        //
        // Rückgabewerte:
        //     true if a process resource is started; false if no new process resource is started
        //     (for example, if an existing process is reused).
        bool Start();
        //
        // Zusammenfassung:
        //     Causes the System.Diagnostics.Process component to wait the specified number
        //     of milliseconds for the associated process to enter an idle state. This overload
        //     applies only to processes with a user interface and, therefore, a message loop.
        //
        // Parameter:
        //   idleTime:
        //     A value of 1 to System.Int32.MaxValue that specifies the amount of time, in
        //     milliseconds, to wait for the associated process to become idle.
        //
        // Rückgabewerte:
        //     true if the associated process has reached an idle state; false if the the timeout
        //     has occurred.
        bool WaitForInputIdle(int idleTime);
    }
}
