using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Core
{
    /// <summary>
    /// Volume is this unit's weight in overall progress and defaults to 1.
    /// </summary>
    public struct ProcessUnit
    {
        public IWorkUnit Unit { get; }
        public uint Volume { get; }
        public string TextID { get; }

        public ProcessUnit(IWorkUnit unit, uint volume = 1, string textId = "")
        {
            Unit = unit;
            Volume = volume;
            TextID = textId;
        }
    }

    public class WorkProcess : IWorkUnit
    {
        private readonly List<ProcessUnit> Units = new List<ProcessUnit>();
        public event Action<double> Progress;
        public event Action<string> Message;
        public event Action Finish;
        public event Predicate<Exception> Error;

        public WorkProcess()
        {
        }

        public WorkProcess(IEnumerable<ProcessUnit> list)
        {
            Units.AddRange(list);
        }

        public void Add(ProcessUnit unit)
        {
            Units.Add(unit);
        }

        public void AddRange(IEnumerable<ProcessUnit> list)
        {
            Units.AddRange(list);
        }

        /// <summary>
        /// Runs on a new foreground thread, so every event fires off the UI thread. Handlers must
        /// marshal to the dispatcher themselves.
        /// </summary>
        public void Start(Utilities.Configuration config)
        {
            var thread = new Thread(() => Run(config));
            thread.Start();
        }

        public void Run(Utilities.Configuration config)
        {
            uint current = 0;
            uint count = (uint)Units.Sum(u => u.Volume);
            try
            {
                foreach (var unit in Units)
                {
                    MessageDelegate(AppText.Text[unit.TextID]);
                    // Maps a unit's 0..1 progress onto the whole run. With volumes 1 and 3 (count
                    // 4), the second unit at 0.5 reports (1 + 1.5) / 4 = 0.625.
                    Action<double> unitProgress = pr => Progress?.Invoke((current + (unit.Volume * pr))/count);

                    var pUnit = unit.Unit as IProgressUnit;
                    if (pUnit != null)
                        pUnit.ProgressChanged += unitProgress;
                    var mUnit = unit.Unit as IMessageUnit;
                    if (mUnit != null)
                        mUnit.MessageChanged += MessageDelegate;
                    // If this throws, the handlers stay attached and the loop stops. The remaining
                    // units never run.
                    unit.Unit.Run(config);
                    if (pUnit != null)
                        pUnit.ProgressChanged -= unitProgress;
                    if (mUnit != null)
                        mUnit.MessageChanged -= MessageDelegate;
                    current += unit.Volume;
                    Progress?.Invoke((double)current / count);
                }

                // Raised only when every unit has completed without an exception.
                Finish?.Invoke();
            }
            catch (Exception e)
            {
                // Unwraps one level so Error sees the underlying exception. The bool that Error
                // returns is ignored.
                if (e is AggregateException ex && ex.InnerException != null)
                    e = ex.InnerException;
                Error?.Invoke(e);
            }
        }

        /// <summary>
        /// A named method gives the same delegate instance for both += and -=.
        /// </summary>
        private void MessageDelegate(string msg)
        {
            Message?.Invoke(msg);
        }
    }

    public class ActionUnit : IWorkUnit
    {
        private readonly Action<Utilities.Configuration> action;

        public ActionUnit(Action<Utilities.Configuration> act)
        {
            action = act;
        }

        public void Run(Utilities.Configuration config)
        {
            action(config);
        }
    }
}
