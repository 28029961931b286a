// Stand-in for the outside ad-offer client (namespace Offer), with only the members that
// src/InstallerOffers calls. It reads a plain JSON collection of this shape:
//
// {
// 	"reportUrl": "https://stats.example/report",
// 	"offers": [
// 		{
// 			"id": 12,                               // non-negative integer
// 			"slug": "opera-browser",                // picks the view in InstallerOffers.View
// 			"tags": ["browser"],                    // optional
// 			"textUrl": "https://offers.example/opera/text.json", // fetched with "?lang=<lang>"
// 			"fileUrl": "https://offers.example/opera/setup.exe",
// 			"args": "/silent",                      // optional, passed to the started file
// 			"skipIfExists": "%ProgramFiles%\\Opera"  // optional; offer not needed if this path exists
// 		}
// 	]
// }
//
// The text at textUrl is a flat JSON object of strings, e.g.
// {"title": "...", "description": "...", "eula": "License", "eulaUrl": "https://..."}.
// Every failure (HTTP, parse, IO, process start) is thrown as OfferException.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Utilities;
using Utilities.JSon;

namespace Offer
{
	public class OfferException: Exception
	{
		public OfferException(string message, Exception inner): base(message, inner) { }
	}

	public static class Handlers
	{
		public static string IconsDir { get; set; }
		public static string DownloadDir { get; set; }
	}

	public class Collection
	{
		public string ReportUrl { get; private set; }
		public List<Item> Items { get; } = new List<Item>();

		public static async Task<Collection> Get(Uri uri)
		{
			try
			{
				var root = Value.Parse(await Http.GetStringAsync(uri)).Obj;
				var collection = new Collection();
				collection.ReportUrl = Field(root, "reportUrl")?.String;
				foreach (var offer in root["offers"].Array)
					collection.Items.Add(new Item(offer.Obj));
				return collection;
			}
			catch (Exception e) when (!(e is OfferException))
			{
				throw new OfferException("offer collection failed: " + uri, e);
			}
		}

		internal static Value Field(Dictionary<string, Value> obj, string key)
		{
			Value val;
			return obj.TryGetValue(key, out val) && !val.IsNull ? val : null;
		}
	}

	public class Item
	{
		private readonly Uri TextUrl;
		private readonly Uri FileUrl;
		private readonly string Args;
		private readonly string SkipIfExists;

		public ulong ID { get; }
		public string Slug { get; }
		public string[] Tags { get; }

		internal Item(Dictionary<string, Value> obj)
		{
			this.ID = checked((ulong)obj["id"].Int64.Value);
			this.Slug = obj["slug"].String;
			this.Tags = Collection.Field(obj, "tags")?.Array.Select(t => t.String).ToArray();
			this.TextUrl = new Uri(obj["textUrl"].String);
			this.FileUrl = new Uri(obj["fileUrl"].String);
			this.Args = Collection.Field(obj, "args")?.String ?? "";
			this.SkipIfExists = Collection.Field(obj, "skipIfExists")?.String;
		}

		/// <summary>
		/// The offer is needed unless its skipIfExists path (environment variables expanded) exists.
		/// </summary>
		public bool CheckNeed()
		{
			if (string.IsNullOrEmpty(this.SkipIfExists))
				return true;
			var path = Environment.ExpandEnvironmentVariables(this.SkipIfExists);
			return !File.Exists(path) && !Directory.Exists(path);
		}

		public async Task<Dictionary<string, string>> GetText(string lang)
		{
			try
			{
				var text = Value.Parse(await Http.GetStringAsync(this.TextUrl.AddQuery("lang", lang))).Obj;
				return text.ToDictionary(p => p.Key, p => p.Value.ValueString);
			}
			catch (Exception e)
			{
				throw new OfferException("offer text failed: " + this.Slug, e);
			}
		}

		/// <summary>
		/// Downloads the offer's file into Handlers.DownloadDir and starts it. Blocks until the
		/// download ends; runs on the post-process thread.
		/// </summary>
		public void Accept()
		{
			try
			{
				var path = Task.Run(() => Http.DownloadFileAsync(this.FileUrl, Handlers.DownloadDir, this.Slug + ".exe")).GetAwaiter().GetResult();
				Process.Start(path, this.Args);
			}
			catch (Exception e)
			{
				throw new OfferException("offer install failed: " + this.Slug, e);
			}
		}
	}
}
