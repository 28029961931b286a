/*
 * Base for pages shown one at a time in AlbumWindow, which sets Wnd and calls the hooks; returning
 * false from OnClosed keeps the window open.
 */
using System.Windows;
using System.Windows.Controls;

namespace Core
{
	/// <summary>
	/// Album page can be load into content control of the AlbumWindow
	/// </summary>
	public class AlbumPage : UserControl
	{
		/// <summary> Ссылка на род. окно </summary>
		public AlbumWindow	Wnd			{ get; set; }
		/// <summary> Имя страницы в статистике </summary>
		public string		StatsName	{ get; set; }

		/// <summary>
		/// Called by the window when this page becomes current.
		/// </summary>
		public virtual void OnStart()
		{ }

		/// <summary>
		/// closing is true when the window itself has closed, false when another page replaces this
		/// one.
		/// </summary>
		public virtual void OnStop(bool closing)
		{ }

		/// <summary>
		/// Called when user clicks Close button. Returning false cancels the window close.
		/// </summary>
		/// <returns></returns>
		public virtual bool OnClosed()
		{
			return true;
		}
	}
}
