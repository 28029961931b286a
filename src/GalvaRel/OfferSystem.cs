/*
 * Drives the offer sequence. Initialize fetches the offer list through the loaded Config and keeps
 * items whose Check passes. Next and AcceptCurrent walk through those items with the Current
 * index, Finish reports and saves the choices, and Run, as a work unit, installs the accepted
 * items. Next leaves Current on the offer it returns until AcceptCurrent advances it, so each
 * choice applies to the offer on screen.
 */
using CydeTor;
using Core;
using Utilities;
using Utilities.JSon;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Controls;
using System.IO;

namespace GalvaRel {
	internal class OfferSystem: IWorkUnit {
		private readonly Config Config;
		private readonly MIDEVIOView View;
		private int Current;
		private string ChoiceFile;
		/// <summary>
		/// Tags of accepted items. Any later item sharing one of them is skipped by Next.
		/// </summary>
		private readonly List<string> AcceptedTags = new List<string>();
		private List<Item> Items = new List<Item>();

		public List<UInt64> Shown { get; } = new List<UInt64>();
		public List<Item> Accepted { get; } = new List<Item>();
		public List<UInt64> Declined { get; } = new List<UInt64>();
		public int Count { get { return Items.Count; } }
		public string Lang { get; set; }

		public OfferSystem(Config config, MIDEVIOView view) {
			Config = config;
			View = view;
		}

		public async Task Initialize(Configuration config) {
			ChoiceFile = config["choice"];
			// The static setters run before InitAsync, so the loaded config already has the client
			// and name when it loads.
			Config.SetHttpClient(Http.Client);
			Config.SetName(config["name"]);
			if (config.Contains("app-path")) {
				Config.SetSoftSubKey(config["app-path"]);
			}
			// Example: with OS version 10.0 on a 64-bit system, Lang "en", ap "x" and no slot key,
			// the query is os=10.0&arch=amd64&locale=en&ap=x&slot=installer.
			await Config.InitAsync(MakeUri(
				config["offersUrl"],
				config["ap"],
				Lang,
				"slot=" + config.Get("slot", "installer")
			));
			View.Init(Http.Client, Config.LayoutRootUrl);
			if (Config.Items != null) {
				foreach (var item in Config.Items) {
					try {
						// Configure runs before Check. An item for which either call throws is
						// dropped instead of aborting the loop.
						item.Configure();
						if (item.Check()) {
							Items.Add(item);
						}
					} catch (Exception) {}
				}
			}
		}

		public async Task<UserControl> Next() {
			// Items that share a tag with an accepted one, or for which the view returns null, are
			// passed over by advancing Current. A shown item leaves Current unchanged.
			while (Current < Items.Count) {
				Item item = Items[Current];
				if (!CheckAcceptedTags(item.Tags)) {
					string lang = ValidateLang(Lang, item.Langs);
					UserControl page = await View.GetAsync(item.Slug, lang);
					if (page != null) {
						Shown.Add(item.ID);
						EventsNode.Send("of-shown", item.Slug);
						return page;
					}
				}
				Current++;
			}
			return null;
		}

		public void AcceptCurrent(bool accepted) {
			try {
				// When Current is out of range, as after Next returned null, the catch makes this
				// a no-op.
				Item item = Items[Current];
				if (accepted) {
					Accepted.Add(item);
					AcceptedTags.AddRange(item.Tags);
					EventsNode.Send("of-accept", item.Slug);
				}
				else {
					Declined.Add(item.ID);
				}
				Current++;
			}
			catch (ArgumentOutOfRangeException) {}
		}

		public void Finish() {
			// A report is defined from the offer ReportUrl only when none exists yet.
			if (GlobalParams.Report == null) {
				GlobalParams.DefineReportOnce(Config.ReportUrl);
			}
			if (GlobalParams.Report != null) {
				GlobalParams.Report.Set("offer:shown", GetReportValue(Shown));
				GlobalParams.Report.Set("offer:accepted", GetReportValue(Accepted.Select(it => it.ID)));
				GlobalParams.Report.Set("offer:declined", GetReportValue(Declined));
			}
			if (!string.IsNullOrEmpty(ChoiceFile)) {
				SaveAccepted(ChoiceFile);
			}
		}

		public void Run(Configuration config) {
			// A failing install is ignored, so the remaining accepted items still install.
			foreach (Item item in Accepted) {
				try {
					item.Install();
				}
				catch {}
			}
		}

		private static Uri MakeUri(string url, string ap, string lang, string tail = "") {
			// os version
			string os = System.Environment.OSVersion.Version.ToString(2);
			// architecture
			string arch = System.Environment.Is64BitOperatingSystem ? "amd64" : "x86";
			// base query
			string qs = string.Format("os={0}&arch={1}&locale={2}", os, arch, lang);
			// affiliate information
			if (!string.IsNullOrEmpty(ap)) {
				qs += string.Format("&ap={0}", ap);
			}
			// tail
			if (!string.IsNullOrEmpty(tail)) {
				qs += string.Format("&{0}", tail);
			}
			return new UriBuilder(url) { Query = qs }.Uri;
		}

		private static string ValidateLang(string lang, string[] supported) {
			// Falls back to "en" when the item does not list the requested language.
			return supported.Contains(lang) ? lang : "en";
		}

		private bool CheckAcceptedTags(string[] tags) {
			foreach (var tag in tags) {
				if (AcceptedTags.Contains(tag)) {
					return true;
				}
			}
			return false;
		}

		private static Value GetReportValue(IEnumerable<UInt64> nums) {
			List<Value> list = new List<Value>();
			list.AddRange(nums.Select(n => new Value(n)));
			return new Value(list);
		}

		private void SaveAccepted(string file) {
			try {
				// Nothing is written when no offer was accepted, so an existing file at that path
				// is left as it is.
				if (Accepted.Count > 0) {
					Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
					// Writes one decimal ID per line.
					File.WriteAllLines(file, Accepted.Select(item => item.ID.ToString()));
				}
			}
			catch {}
		}
	}
}
