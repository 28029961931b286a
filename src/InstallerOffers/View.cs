using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace InstallerOffers
{
	internal static class View
	{
		private delegate void ChildHandler(FrameworkElement element);

		/// <summary>
		/// Returns null when the slug is unregistered or the type is not a UserControl; the session
		/// then moves on to the next offer.
		/// </summary>
		public static UserControl Get(string slug, Dictionary<string, string> text)
		{
			Type type;
			if (Controls.TryGetValue(slug, out type))
			{
				var control = Activator.CreateInstance(type) as UserControl;
				if (control != null)
				{
					InitControl(control, text);
					return control;
				}
			}
			return null;
		}

		public static IEnumerable<string> All { get { return Controls.Select(p => p.Key); } }

		#region misc

		/// <summary>
		/// Several slugs can map to the same control type, and each slug gets a fresh instance.
		/// </summary>
		private static readonly Dictionary<string, Type> Controls = new Dictionary<string, Type>()
		{
			{ "360-total-security-av", typeof(MIDEVIO.View.Controls.TotalSec) },
			{ "appsearch", typeof(MIDEVIO.View.Controls.AppSearch) },
			{ "avast-free-antivirus", typeof(MIDEVIO.View.Controls.AvastFree) },
			{ "avast-p", typeof(MIDEVIO.View.Controls.AvastP) },
			{ "avg-secure-browser", typeof(MIDEVIO.View.Controls.AvgSecBrowser) },
			{ "cleaner", typeof(MIDEVIO.View.Controls.Cleaner) },
			{ "lesta-double", typeof(MIDEVIO.View.Controls.LestaDouble) },
			{ "lesta-ships", typeof(MIDEVIO.View.Controls.LestaShips) },
			{ "lesta-tanks", typeof(MIDEVIO.View.Controls.LestaTanks) },
			{ "multipassword", typeof(MIDEVIO.View.Controls.MultiPassword) },
			{ "opera-browser", typeof(MIDEVIO.View.Controls.OperaBrowser) },
			{ "opera-browser-spotify", typeof(MIDEVIO.View.Controls.OperaBrowserSp) },
			{ "opera-browser-y", typeof(MIDEVIO.View.Controls.OperaBrowserY) },
			{ "opera-gx", typeof(MIDEVIO.View.Controls.OperaGX) },
			{ "opera-gx-origin", typeof(MIDEVIO.View.Controls.OperaGXOrigin) },
			{ "pdfstorm", typeof(MIDEVIO.View.Controls.PdfStorm) },
			{ "super-game-launcher", typeof(MIDEVIO.View.Controls.SGL) },
			{ "tesla-browser", typeof(MIDEVIO.View.Controls.TeslaBrowser) },
			{ "total-av", typeof(MIDEVIO.View.Controls.TotalAv) },
			{ "tv-programacao", typeof(MIDEVIO.View.Controls.TvProgramacao) },
			{ "tvprograms", typeof(MIDEVIO.View.Controls.TvPrograms) },
			{ "wowpaper", typeof(MIDEVIO.View.Controls.WowPaper) },
			{ "yandex-browser", typeof(MIDEVIO.View.Controls.Yandex) },
			{ "yandex-browser-ooo-cpa-cis-5-198714", typeof(MIDEVIO.View.Controls.Yandex) },
			{ "yandex-browser-ooo-ppa-kz-11-198712", typeof(MIDEVIO.View.Controls.Yandex) },
			{ "yandex-browser-tr", typeof(MIDEVIO.View.Controls.Yandex) },
			{ "yandex-search-extension", typeof(MIDEVIO.View.Controls.Yandex) },
			{ "zipsoft", typeof(MIDEVIO.View.Controls.ZipSoft) },
		};

		/// <summary>
		/// Localizes every TextBlock in the control's logical tree using the downloaded text table.
		/// </summary>
		private static void InitControl(UserControl control, Dictionary<string, string> text)
		{
			ForeachChildren(control, e =>
			{
				var txtBlock = e as TextBlock;
				if (txtBlock != null)
					ForeachInlines(txtBlock.Inlines, text);
			});
		}

		private static void ForeachChildren(FrameworkElement element, ChildHandler handler)
		{
			foreach (var child in LogicalTreeHelper.GetChildren(element))
			{
				var childElement = child as FrameworkElement;
				if (childElement != null)
				{
					handler(childElement);
					// Recurses depth-first, so a parent is handled before its children.
					ForeachChildren(childElement, handler);
				}
			}
		}

		private static void ForeachInlines(InlineCollection inlines, Dictionary<string, string> text)
		{
			// Inlines are walked by their sibling links. Each Run's text is treated as a key into
			// the table; a run with no matching key keeps its text.
			for (var inline = inlines.FirstInline; inline != null; inline = inline.NextInline)
			{
				var run = inline as Run;
				if (run != null)
				{
					string val;
					if (text.TryGetValue(run.Text, out val))
						run.Text = val;
				}
				else
				{
					var hyperlink = inline as Hyperlink;
					if (hyperlink != null)
					{
						// Links open through the handler below, because a hyperlink outside a
						// navigation host does not navigate on its own.
						hyperlink.RequestNavigate += RequestNavigate;
						ForeachInlines(hyperlink.Inlines, text);
						// The link's Tag names the table key for its target. A missing key leaves
						// NavigateUri as it was, and a malformed value is ignored.
						var tag = hyperlink.Tag as string;
						string uri;
						if (tag != null && text.TryGetValue(tag, out uri))
						{
							try { hyperlink.NavigateUri = new Uri(uri); }
							catch (UriFormatException) { }
						}
					}
				}
			}
		}

		private static void RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			var uri = e.Uri;
			// Only absolute http or https addresses are started, so no other scheme or local path
			// reaches the shell.
			if (uri != null && uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
				System.Diagnostics.Process.Start(uri.AbsoluteUri);
		}

		#endregion
	}
}
