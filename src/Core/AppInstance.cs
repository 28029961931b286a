namespace Core
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;

    /// <summary>
    /// Запущенное установленное приложение
    /// </summary>
    public interface IAppInstance
    {
        bool IsRunning { get; }
        void Stop();
    }

    /// <summary>
    /// Приложение, слушающее именованный канал с именем продукта: команда в канал просит его завершиться
    /// </summary>
    public class PipeAppInstance : IAppInstance
    {
        private const int ConnectTimeout = 200;   // ms
        private const int StopTimeout = 10000;    // ms

        private readonly string Name;
        private readonly string Command;

        public PipeAppInstance( string name, string command )
        {
            Name = name;
            Command = command;
        }

        public bool IsRunning
        {
            get
            {
                using (var pipe = new NamedPipeClientStream( ".", Name, PipeDirection.Out ))
                {
                    try
                    {
                        pipe.Connect( ConnectTimeout );
                        return true;
                    }
                    catch (Exception e) when (e is TimeoutException || e is IOException) { return false; }
                }
            }
        }

        /// <summary>
        /// Посылает команду и ждёт, пока канал не закроется
        /// </summary>
        public void Stop()
        {
            try
            {
                using (var pipe = new NamedPipeClientStream( ".", Name, PipeDirection.Out ))
                {
                    pipe.Connect( ConnectTimeout );
                    using (var writer = new StreamWriter( pipe ))
                        writer.WriteLine( Command );
                }
            }
            catch (Exception e) when (e is TimeoutException || e is IOException) { return; }

            var watch = Stopwatch.StartNew();
            while (IsRunning && watch.ElapsedMilliseconds < StopTimeout)
                System.Threading.Thread.Sleep( 100 );
        }
    }
}
