using System;
using System.Threading;
using System.Threading.Tasks;

namespace Core
{
    /// <summary>
    /// This class checks to make sure only one instance of
    /// this application is running at a time.
    /// </summary>
    class SingleInstance : IDisposable
    {
        private readonly string Name;
        private EventWaitHandle Handle;
        private Task SignalTask;
        private bool Actual = true;

        public SingleInstance(string name)
        {
            Name = name;
        }

        /// <summary>
        /// check if the first specific instance
        /// </summary>
        public bool Startup(Action nextStartup)
        {
            try
            {
                // If the named event already exists, another instance owns it. Signal that
                // instance and report false so this one exits.
                Handle = EventWaitHandle.OpenExisting(Name);
                Handle.Set();
                Handle.Dispose();
                Handle = null;
                return false;
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // AutoReset means each Set wakes the loop exactly once.
                Handle = new EventWaitHandle(false, EventResetMode.AutoReset, Name);
            }

            SignalTask = Task.Run(() =>
            {
                // Each signal from a later launch runs nextStartup on a pool thread. Actual is
                // checked after waking, so the Set in Dispose ends the loop instead of invoking
                // the callback.
                while (Handle.WaitOne() && Actual)
                {
                    nextStartup?.Invoke();
                }
            });

            return true;
        }

        public void Dispose()
        {
            Actual = false;
            Handle?.Set();
            // Waits at most one second. If the task is still running, Task.Dispose throws
            // InvalidOperationException, which is caught below.
            SignalTask?.Wait(TimeSpan.FromSeconds(1));
            Handle?.Dispose();
            try
            {
                SignalTask?.Dispose();
            }
            catch(InvalidOperationException) { }
        }
    }
}
