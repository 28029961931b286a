namespace Core.Installer
{
	/// <summary> Выполнение основных действий по настройке </summary>
	public class GeneralOptionsSetter : IWorkUnit
	{
		public void Run(Utilities.Configuration config)
		{
			Properties prop = new Properties( config );

			if (prop.IsCompleted)
			{
				if (config.Mark( "opt.desktop" ))
					GeneralOptions.AddDesktopShortcut( config );
				if (config.Mark( "opt.menu" ))
					GeneralOptions.AddAppMenuShortcut( config );
				if (config.Mark( "opt.startup" ))
					GeneralOptions.AddAppToStartUp( config );
			}
		}
	}
}
