using System;
using System.Collections.Generic;
using System.Reflection;
using SelriRel;
using Utilities;

namespace Core.Installer
{
    internal static class Statistics
    {
        private const string EventsTabName = "installer_product";

        public static Table2 Events { get; private set; }

        private static bool IsActivated;

        public static void Initialize( Configuration config )
        {
            string scsAddr = config.Get("scsaddr", null);
            if ( !string.IsNullOrEmpty( scsAddr ) )
                SCS.SetRemoteStorage( new Uri(scsAddr) );

            Events = SCS.CreateTable2( EventsTabName, Guid.Empty );
            Events.Context["app"] = config.Get("name", null);
        }

        public static void Send()
        {
            if (IsActivated)
                Events?.Send();
        }

        public static void LaunchEvent( Configuration config, params string[] parameters )
        {
            List<KeyValuePair<string, string>> baggageParams = 
                SCS.ParseBaggage( config.Get("baggage", string.Empty) );
            SCS.AppendParameters( baggageParams, parameters );
            SCS.Append( baggageParams, "version", Assembly.GetExecutingAssembly().GetName().Version.ToString(3) );
            SCS.Append( baggageParams, "ap", config.Get("ap", string.Empty) );
            SCS.Append( baggageParams, "lang", config.Get("initlang", string.Empty) );

            Events.Record( "launch", baggageParams );

            RemoteStorage.Client = Http.Client;
            IsActivated = true;
        }

    }
}
