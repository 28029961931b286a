namespace Core
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Reflection;
    using System.Security.Principal;
    using Utilities;
    using Utilities.JSon;

    /// <summary>
    /// Общие действия установщика
    /// </summary>
    public static class Utils
    {
        public delegate void UnpackingHandle( int current, int total );

        public class UnpackException : Exception
        {
            public UnpackException( string message ) : base( message ) { }
        }

        /// <summary>
        /// Каталог установки: "dir.install" из командной строки или каталог по умолчанию ("dir.default")
        /// </summary>
        public static void DefineInstallDir( Configuration config )
        {
            var root = Environment.GetFolderPath( config.Mark("noadmin")
                ? Environment.SpecialFolder.LocalApplicationData
                : Environment.SpecialFolder.ProgramFiles );
            config["dir.default"] = Path.Combine( root, config["name"] );
            if ( !config.Contains("dir.install") || config["dir.install"].Length == 0 )
                config["dir.install"] = config["dir.default"];
        }

        /// <summary>
        /// Распаковывает zip-архив в каталог, пропуская файлы из ignoreList
        /// </summary>
        public static void Unpack( Stream stream, string dir, UnpackingHandle handle, string[] ignoreList )
        {
            try
            {
                using (var zip = new ZipArchive( stream, ZipArchiveMode.Read, true ))
                {
                    var files = zip.Entries.Where( e => e.Name.Length > 0 &&
                        (ignoreList == null || !ignoreList.Contains( e.FullName, StringComparer.OrdinalIgnoreCase )) ).ToList();
                    Directory.CreateDirectory( dir );
                    for (int i = 0; i < files.Count; i++)
                    {
                        string path = Path.Combine( dir, files[i].FullName );
                        Directory.CreateDirectory( Path.GetDirectoryName( path ) );
                        files[i].ExtractToFile( path, true );
                        handle?.Invoke( i + 1, files.Count );
                    }
                }
            }
            catch (InvalidDataException e)
            {
                throw new UnpackException( e.Message );
            }
        }

        /// <summary>
        /// Распаковывает встроенный дистрибутив; false, если его нет
        /// </summary>
        public static bool UnpackFromResources( string name, string dir, UnpackingHandle handle = null, string[] ignoreList = null )
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream( name ))
            {
                if (stream == null)
                    return false;
                Unpack( stream, dir, handle, ignoreList );
                return true;
            }
        }

        /// <summary>
        /// "x,y" → (x, y); null, если это не позиция
        /// </summary>
        public static Tuple<int, int> ParsePosition( string pos )
        {
            var parts = (pos ?? string.Empty).Split( ',' );
            if (parts.Length == 2 && int.TryParse( parts[0].Trim(), out int x ) && int.TryParse( parts[1].Trim(), out int y ))
                return Tuple.Create( x, y );
            return null;
        }

        /// <summary>
        /// Без "ap" в конфигурации берёт его из реестра прошлой установки (RegistrationWork)
        /// </summary>
        public static void ReadAP( Configuration config )
        {
            if ( config.Contains("ap") )
                return;
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey( new Properties( config ).AppRegKey ))
                {
                    var ap = key?.GetValue( "ap" ) as string;
                    if ( !string.IsNullOrEmpty( ap ) )
                        config["ap"] = ap;
                }
            }
            catch (Exception e) when (e is System.Security.SecurityException || e is IOException || e is UnauthorizedAccessException) { }
        }

        public static void InitHttp()
        {
            var name = Assembly.GetExecutingAssembly().GetName();
            Http.Init( name.Name + "/" + name.Version.ToString(3) );
        }

        public static void StartInstallApp( Configuration config )
        {
            var prop = new Properties( config );
            Process.Start( new ProcessStartInfo( prop.InstallPath ) { WorkingDirectory = prop.InstallDir, UseShellExecute = false } );
        }

        /// <summary>
        /// true, если в каталог (или в ближайший существующий над ним) нельзя писать без прав администратора
        /// </summary>
        public static bool NeedAdminAccess( string dir )
        {
            while ( !string.IsNullOrEmpty(dir) && !Directory.Exists( dir ) )
                dir = Path.GetDirectoryName( dir );
            if ( string.IsNullOrEmpty(dir) )
                return true;
            try
            {
                string probe = Path.Combine( dir, Guid.NewGuid().ToString( "N" ) );
                File.WriteAllBytes( probe, new byte[0] );
                File.Delete( probe );
                return false;
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is IOException)
            {
                return true;
            }
        }

        public static bool CheckAdminRole()
        {
            return new WindowsPrincipal( WindowsIdentity.GetCurrent() ).IsInRole( WindowsBuiltInRole.Administrator );
        }

        public static void ExecuteAsAdmin( string app, string args, string dir )
        {
            Process.Start( new ProcessStartInfo( app, args ) { Verb = "runas", UseShellExecute = true, WorkingDirectory = dir } );
        }

        /// <summary>
        /// Переносит поля json-объекта в конфигурацию как "prefix.key"; вложенные объекты - рекурсивно
        /// </summary>
        public static void AddToConfigJsonObject( Value obj, string prefix, Configuration config, bool overwrite )
        {
            if (obj.Obj == null)
                return;
            foreach (var field in obj.Obj)
            {
                string key = prefix.Length == 0 ? field.Key : prefix + "." + field.Key;
                if (field.Value.Obj != null)
                    AddToConfigJsonObject( field.Value, key, config, overwrite );
                else if (!field.Value.IsNull && (overwrite || !config.Contains( key )))
                    config[key] = field.Value.ValueString;
            }
        }
    }
}
