// Stand-in for the outside ad views (MIDEVIO.View.Controls) named in
// src/InstallerOffers/View.cs. Each view shows the offer's text: View.InitControl replaces the
// runs "title" and "description" and the link text "eula" with the offer's text table, and sets
// the link's target from its "eulaUrl" key. Accept and decline are the buttons of OfferPage.

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MIDEVIO.View.Controls
{
	public class OfferView: UserControl
	{
		public OfferView()
		{
			var panel = new StackPanel { Margin = new Thickness(16) };
			panel.Children.Add(new TextBlock(new Run("title")) { FontSize = 18, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
			panel.Children.Add(new TextBlock(new Run("description")) { Margin = new Thickness(0, 8, 0, 8), TextWrapping = TextWrapping.Wrap });
			panel.Children.Add(new TextBlock(new Hyperlink(new Run("eula")) { Tag = "eulaUrl" }));
			this.Content = panel;
		}
	}

	public class AppSearch: OfferView { }
	public class AvastFree: OfferView { }
	public class AvastP: OfferView { }
	public class AvgSecBrowser: OfferView { }
	public class Cleaner: OfferView { }
	public class LestaDouble: OfferView { }
	public class LestaShips: OfferView { }
	public class LestaTanks: OfferView { }
	public class MultiPassword: OfferView { }
	public class OperaBrowser: OfferView { }
	public class OperaBrowserSp: OfferView { }
	public class OperaBrowserY: OfferView { }
	public class OperaGX: OfferView { }
	public class OperaGXOrigin: OfferView { }
	public class PdfStorm: OfferView { }
	public class SGL: OfferView { }
	public class TeslaBrowser: OfferView { }
	public class TotalAv: OfferView { }
	public class TotalSec: OfferView { }
	public class TvProgramacao: OfferView { }
	public class TvPrograms: OfferView { }
	public class WowPaper: OfferView { }
	public class Yandex: OfferView { }
	public class ZipSoft: OfferView { }
}
