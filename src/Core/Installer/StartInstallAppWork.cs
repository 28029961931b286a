using Utilities;

namespace Core.Installer
{
	/// <summary>
	/// Запускает приложение "Центр драйверов"
	/// </summary>
	public class StartInstallAppWork : IWorkUnit
	{
		public void Run( Configuration config ) { Utils.StartInstallApp( config ); }
	}
}
