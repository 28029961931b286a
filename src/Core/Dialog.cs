namespace Core
{
    using System.Windows;

    public static class Dialog
    {
        /// <returns>true, если пользователь ответил "да"</returns>
        public static bool Warning( Window owner, string text )
        {
            return MessageBox.Show( owner, text, owner?.Title ?? string.Empty,
                MessageBoxButton.YesNo, MessageBoxImage.Warning ) == MessageBoxResult.Yes;
        }

        public static void Error( Window owner, string text, string header )
        {
            MessageBox.Show( owner, text, header, MessageBoxButton.OK, MessageBoxImage.Error );
        }
    }
}
