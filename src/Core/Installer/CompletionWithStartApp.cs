namespace Core.Installer
{
    /// <summary>
    /// Завершение с запуском приложения, без рекламы
    /// </summary>
    internal class CompletionWithStartApp : ICompletion
    {
        public bool IsActive { get { return false; } }

        public IWorkUnit Work { get { return new StartInstallAppWork(); } }
        public AlbumPage Page { get { return null; } }

        public void Initialize( Utilities.Configuration config ) {}
    }
}
