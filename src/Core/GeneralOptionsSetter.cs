/*
 * After Properties reports a completed install, adds a desktop shortcut, an app-menu shortcut and
 * a startup entry, each only when config.Mark returns true for its opt.* key.
 */
using Utilities;

namespace Core
{
    public class GeneralOptionsSetter : IWorkUnit
    {
       public void Run(Configuration config)
       {
           Properties props = new Properties(config);
           if (props.IsCompleted)
           {
             if (config.Mark("opt.desktop"))
             {
                 GeneralOptions.AddDesktopShortcut(config);
             }

            if (config.Mark("opt.menu"))
            {
                GeneralOptions.AddAppMenuShortcut(config);
            }

            if (config.Mark("opt.startup"))
            {
                 GeneralOptions.AddAppToStartUp(config);
            }
           }
       }
    }
}
