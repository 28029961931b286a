using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Core
{
    public class AlbumPage : UserControl
    {
        /// <summary> Ссылка на род. окно </summary>
        public AlbumWindow Wnd { get; set; }
        
        /// <summary> Имя страницы в статистике </summary>
        public string StatsName { get; set; }
        
        #region Events

        /// <summary>
        /// Called by the window when this page becomes current.
        /// </summary>
        public virtual void OnStart() { }

        /// <summary>
        /// closing is true when the window itself has closed, false when another page replaces this
        /// one.
        /// </summary>
        public virtual void OnStop(bool closing) { }
        
        /// <summary>
        /// Returning false cancels the window close.
        /// </summary>
        public virtual bool OnClosed() => true;

        #endregion

    }

}
