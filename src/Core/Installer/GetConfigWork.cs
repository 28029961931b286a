namespace Core.Installer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Utilities;
    using Utilities.JSon;

    /// <summary>
    /// Загружает конфигурацию установки
    /// </summary>
    public class GetConfigWork : IWorkUnit
    {
        private static readonly String[] RootObjs = { "application", "client" };


        public void Run(Configuration config)
        {
            Properties prop = new Properties( config );
            if ( prop.NoMIDEVIO ) // skip
                return;

            if ( prop.SkipRemoteConfigFetch )
                ApplyReporting( config );
            else
            {
                try
                {
                    OSInfo os = OSInfo.Current;
                    Dictionary<string, Value> cfg = Value.Parse( Http.GetString( MakeUri(
                        config[ "urls.config" ],
                        os.Version.ToString(2), os.Arch, config[ "ap" ]
                    ) ) ).Obj;

                    if (cfg != null)
                        foreach ( var option in cfg )
                        {
                            if ( RootObjs.Contains(option.Key) )
                                Utils.AddToConfigJsonObject( option.Value, "", config, true );
                            else if (option.Value.Obj != null)
                                Utils.AddToConfigJsonObject( option.Value, option.Key, config, false );
                            else if (!option.Value.IsNull)
                                config[ option.Key ] = option.Value.ValueString;
                        }
                }
                catch (Exception e)
                {
                    if ( config.Contains("urls.distr") )    //real distr address in embedded config
                        return;

                    if ( e.InnerException is HttpException err)
                        throw new WorkException( AppText.Text[ "err.connect" ], err.Message );
                    throw;
                }

                // overriding distr url
                var url = config["urls.installer"];
                if ( !string.IsNullOrEmpty(url) )
                    config["urls.distr"] = url;

                ApplyReporting( config );
            }
        }

        private static void ApplyReporting( Configuration config )
        {
            if ( config.Contains("reportUrl") )
                GlobalParams.DefineReport( config["reportUrl"] );
        }

        public static Uri MakeUri( string url, string os, string arch, string ap )
        {
            Uri uri = new Uri( url );
            var qr = new Dictionary<string, string>(3);
            qr.Add( "os", os );
            qr.Add( "arch", arch );
            qr.Add( "locale", AppText.CurrentLang );
            if ( !string.IsNullOrEmpty(ap) )
                qr.Add("ap", ap);
            return Http.AddQuery( uri, qr );
        }
    }
}
