using System;

namespace Core
{
    /// <summary>
    /// One step of a work process or of the post-processing.
    /// </summary>
    public interface IWorkUnit
    {
        void Run(Utilities.Configuration config);
    }

    /// <summary>
    /// A unit that reports its own progress, 0..1.
    /// </summary>
    public interface IProgressUnit
    {
        event Action<double> ProgressChanged;
    }

    /// <summary>
    /// A unit that reports what it is doing.
    /// </summary>
    public interface IMessageUnit
    {
        event Action<string> MessageChanged;
    }
}
