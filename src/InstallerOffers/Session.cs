using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace InstallerOffers
{
	/// <summary>
	/// Holds one run through the offers: the queue still to show, the tags of accepted offers, and
	/// the IDs recorded for the usage report.
	/// </summary>
	internal class Session
	{
		private readonly Uri Uri;
		private Offer.Collection Collection = null;
		private readonly Queue<Offer.Item> Offers = new Queue<Offer.Item>();
		private readonly List<string> AcceptedTags = new List<string>();
		private readonly List<UInt64> Shown = new List<ulong>();
		private readonly List<UInt64> Accepted = new List<ulong>();
		private readonly List<UInt64> Declined = new List<ulong>();
		private Offer.Item Current = null;

		public int Count { get { return this.Offers.Count; } }

		public Session(Uri uri)
		{
			this.Uri = uri;
		}

		public async Task Initialize(Utilities.Configuration config)
		{
			var setup = new Core.Properties(config);
			Offer.Handlers.IconsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), setup.AppPath);
			Offer.Handlers.DownloadDir = Path.Combine(setup.TempDir, "Offers");

			// An absent slot stays null; a present one becomes "slot=<value>".
			var slot = config.Get("slot", null);
			if (slot != null)
				slot = string.Format("slot={0}", slot);

			// Any of these failures leaves the queue empty, so Next returns null and the page
			// closes without showing anything.
			try
			{
				this.Collection = await Offer.Collection.Get(this.Uri);
				Core.GlobalParams.DefineReportOnce(this.Collection.ReportUrl);
				// CheckNeed runs off the UI thread, and the queue is filled back on the caller's
				// context once every item has been checked.
				var offers = await Task.Run(() =>
				{
					var list = new List<Offer.Item>();
					foreach (var item in this.Collection.Items)
					{
						if (item.CheckNeed())
							list.Add(item);
					}
					return list;
				});
				foreach (var offer in offers)
					this.Offers.Enqueue(offer);
			}
			catch (UriFormatException) { }
			catch (InvalidOperationException) { }
			catch (Offer.OfferException) { }
			catch (Utilities.ResponseException) { }
		}

		public void Finish()
		{
			// With no report defined, the recorded IDs are dropped.
			if (Core.GlobalParams.Report != null)
			{
				Core.GlobalParams.Report.Set("offer:shown", ToJsonArray(this.Shown));
				Core.GlobalParams.Report.Set("offer:accepted", ToJsonArray(this.Accepted));
				Core.GlobalParams.Report.Set("offer:declined", ToJsonArray(this.Declined));
			}
		}

		public async Task<UserControl> Next()
		{
			while (this.Offers.Count > 0)
			{
				var item = this.Offers.Dequeue();
				// An offer sharing any tag with an already accepted offer is skipped without being
				// recorded as shown.
				if (!this.CheckAcceptedTags(item.Tags))
				{
					try
					{
						var text = await item.GetText(Core.AppText.CurrentLang);
						var control = View.Get(item.Slug, text);
						// A slug with no registered view, or a text download that fails, skips the
						// offer and the loop tries the next one.
						if (control != null)
						{
							this.Current = item;
							// Only offers whose control was actually built count as shown.
							this.Shown.Add(item.ID);
							Core.EventsNode.Send("of-shown", item.Slug);
							return control;
						}
					}
					catch (Offer.OfferException) { }
					catch (Utilities.ResponseException) { }
				}
			}
			return null;
		}

		public void SetChoice(bool accepted)
		{
			if (this.Current == null)
				throw new ArgumentNullException("no current offer");

			if (accepted)
			{
				this.Accepted.Add(this.Current.ID);
				Core.EventsNode.Send("of-accept", this.Current.Slug);
				if (this.Current.Tags != null)
					this.AcceptedTags.AddRange(this.Current.Tags);
				// Installation is only queued here; it runs later, with the other post-processing
				// work.
				var work = new OfferInstallWork(this.Current);
				Core.GlobalParams.PostProcess.Add(work);
			}
			else
				this.Declined.Add(this.Current.ID);
			// Cleared so a second click for the same offer throws instead of being recorded twice.
			this.Current = null;
		}

		private bool CheckAcceptedTags(string[] tags)
		{
			// A null or empty tag list never blocks an offer.
			if (tags == null || tags.Length == 0)
				return false;
			foreach (var tag in tags)
			{
				if (this.AcceptedTags.Contains(tag))
					return true;
			}
			return false;
		}

		private static Utilities.JSon.Value ToJsonArray(IEnumerable<UInt64> vals)
		{
			return new Utilities.JSon.Value(vals.Select(i => new Utilities.JSon.Value(i)));
		}
	}
}
