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
		public AlbumWindow	Wnd			{ get; set; }
		public string		StatsName	{ get; set; }

		public virtual void OnStart()
		{ }

		public virtual void OnStop(bool closing)
		{ }

		/// <summary>
		/// Called when user clicks Close button
		/// </summary>
		/// <returns></returns>
		public virtual bool OnClosed()
		{
			return true;
		}
	}
}
