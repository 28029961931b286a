namespace Core
{
    using System;
    using Utilities.JSon;

    /// <summary>
    /// Общее состояние установки: работы при выходе и отчёт
    /// </summary>
    public static class GlobalParams
    {
        /// <summary>
        /// Выполняется при выходе из программы (InstallApp.Application_Exit)
        /// </summary>
        public static WorkList PostProcess { get; } = new WorkList();

        public static Report Report { get; private set; }

        /// <summary>
        /// Отчёт отправляется при выходе, вместе с прочей пост-обработкой
        /// </summary>
        public static void DefineReport( string url )
        {
            Report = new Report( new Uri( url ) );
            PostProcess.Add( Report );
        }

        public static void DefineReportOnce( string url )
        {
            if (Report == null && !string.IsNullOrEmpty( url ))
                DefineReport( url );
        }

        public static void SetInstallReport( bool complete )
        {
            if (Report == null)
                return;
            Report.Set( "install", new Value( complete ) );
            Report.Run( null );
        }
    }
}
