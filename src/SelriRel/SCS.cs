/*
 * Records usage events as newline-ended text lines and hands each batch to an IStorage. SCS holds
 * process-wide state: one session id and the Storage given to new tables, so SetRemoteStorage must
 * run before CreateTable1 or CreateTable2 for those tables to post to the server. Each table's
 * list starts with a header built from its name, version and parameters. Recording adds one
 * timestamped line and sends once the list exceeds BatchSize, after which the list restarts with
 * only the header. Table2 also appends its Context pairs to every line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace SelriRel
{
	/// <summary>
	/// SCS statics
	/// </summary>
	public static class SCS
	{
		/// <summary>
		/// Created once per process, so every table made here carries the same session id in its
		/// header.
		/// </summary>
		private static readonly string SessionID = Guid.NewGuid().ToString();

		/// <summary>
		/// Storage that receives the recorded table data.
		/// </summary>
		public static IStorage Storage { get; set; } = new ConsoleStorage();

		/// <summary>
		/// Set the SCS server URL and http client to PostAsync.
		/// </summary>
		/// <param name="url">SCS Server URL</param>
		public static void SetRemoteStorage(Uri url)
		{
			SetRemoteStorage(url, new HttpClient());
		}

		/// <summary>
		/// Set the SCS server URL and http client to PostAsync.
		/// </summary>
		/// <param name="url">>SCS Server URL</param>
		/// <param name="client">HttpClient instance</param>
		public static void SetRemoteStorage(Uri url, HttpClient client)
		{
			// Client is static, so this replaces the client for every RemoteStorage, including
			// ones made earlier.
			RemoteStorage.Client	= client;
			// Tables already created keep the storage they were given; only tables created after
			// this call use the new one.
			Storage					= new RemoteStorage(url);
		}

		/// <summary>
		/// Create a new events table V1
		/// </summary>
		/// <param name="name">Table name</param>
		/// <returns></returns>
		public static Table1 CreateTable1(string name)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentException("Table name is null or empty");
			return new Table1(name, SessionID, Storage);
		}

		/// <summary>
		/// Create a new events table V2
		/// </summary>
		/// <param name="name">Table name</param>
		/// <param name="clientId">Unique client id</param>
		/// <returns></returns>
		public static Table2 CreateTable2(string name, Guid clientId)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentException("Table name is null or empty");
			return new Table2(name, SessionID, clientId.ToString(), Storage);
		}

		/// <summary>
		/// Parse baggage string string to list of key value pairs
		/// </summary>
		/// <param name="baggage">baggage string</param>
		/// <returns></returns>
		public static List<KeyValuePair<string, string>> ParseBaggage(string baggage)
		{
			// Splits on commas, then on the first equals sign, trimming both sides; a b=1, c
			// ,,d=x=y input yields (a b,1), (c,""), (d,x=y), and a null string throws.
			var items = new List<KeyValuePair<string, string>>();
			foreach (var pair in baggage.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int i = pair.IndexOf('=');
				if (i < 0)
					items.Add(new KeyValuePair<string, string>(pair.Trim(), string.Empty));
				else
				{
					var key = pair.Substring(0, i).Trim();
					var val = pair.Substring(i + 1).Trim();
					items.Add(new KeyValuePair<string, string>(key, val));
				}
			}
			return items;
		}

		/// <summary>
		/// Append list to dictionary
		/// </summary>
		/// <param name="dict">destination dictionary</param>
		/// <param name="pairs">source list</param>
		public static void AppendPairs(this Dictionary<string, string> dict, IEnumerable<KeyValuePair<string, string>> pairs)
		{
			foreach(var pair in pairs)
			{
				dict[pair.Key] = pair.Value;
			}
		}

		/// <summary>
		/// Pairs consecutive items as key and value; an odd count leaves the last key with an empty
		/// value, so (a,1,b) adds (a,1) and (b,"").
		/// </summary>
		public static void AppendParameters(this List<KeyValuePair<string, string>> list, params string[] parameters)
		{
			string key = null;
			foreach (var item in parameters)
			{
				if (key == null)
					key = item;
				else
				{
					list.Add(new KeyValuePair<string, string>(key, item));
					key = null;
				}
			}
			if (key != null)
				list.Add(new KeyValuePair<string, string>(key, string.Empty));
		}

		public static void Append(this List<KeyValuePair<string, string>> list, string key, string val = "")
		{
			list.Add(new KeyValuePair<string, string>(key, val));
		}
	}

	/// <summary>
	/// Base SCS table
	/// </summary>
	public class Table
	{
		/// <summary>
		/// Is data present
		/// </summary>
		public bool HasData { get { return Data.Count > 1; } }

		/// <summary>
		/// Batch count limit, default 1000
		/// </summary>
		public int BatchSize { get; set; } = 1000;

		/// <summary>
		/// Storage instance, by default takes from SCS.Storage property
		/// </summary>
		public IStorage Storage { get; set; }

		/// <summary>
		/// Send data to storage
		/// </summary>
		public void Send()
		{
			// Data always holds the header, so HasData means at least one event; the batch is
			// reset even when Storage is null, dropping those lines.
			if (HasData)
			{
				Storage?.Send(ToString());
				NewBatch();
			}
		}

		/// <summary>
		/// Asynchronously sends data to repository
		/// </summary>
		/// <returns>task</returns>
		public async Task SendAsync()
		{
			if (HasData)
			{
				var storage = Storage;
				if (storage != null)
					await storage.SendAsync(ToString());
				NewBatch();
			}
		}

		#region INTERNALS

		protected List<string> Data { get; } = new List<string>();
		private readonly string Name;
		private readonly int Version;
		private readonly string[] Params;

		protected Table(string name, int version, IStorage storage, params string[] pars)
		{
			Name	= name;
			Version = version;
			Params	= pars;
			Storage	= storage;
			NewBatch();
		}

		protected void NewBatch()
		{
			Data.Clear();
			Data.Add(GetHeader());
		}

		private string GetHeader()
		{
			var b = new StringBuilder(256);
			// For a Table2 named setup this yields SDTP 1 setup 2 followed by the session id and
			// client id, ending with a line break.
			b.Append("SDTP 1 ");
			b.Append(Name);
			b.Append(' ');
			b.Append(Version);
			foreach (var p in Params)
			{
				b.Append(' ');
				b.Append(p);
			}
			b.Append('\n');
			return b.ToString();
		}

		public override string ToString()
		{
			var b = new StringBuilder(1024);
			foreach (var r in Data)
				b.Append(r);
			return b.ToString();
		}

		#endregion
	}

	/// <summary>
	/// SCS table V1
	/// </summary>
	public class Table1 : Table
	{
		public Table1(string name, string gid, IStorage storage) : base(name, 1, storage, gid)
		{ }

		/// <summary>
		/// Record event with timestamp
		/// </summary>
		/// <param name="name">event name</param>
		public void Event(string name)
		{
			long timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			Data.Add(string.Format("{0}|{1}\n", timestamp, name));
			// The count includes the header, so with BatchSize 1000 the send happens when the
			// 1000th event is added.
			if (Data.Count > BatchSize)
				Send();
		}

		/// <summary>
		/// Record event with timestamp
		/// </summary>
		/// <param name="name">event name</param>
		/// <param name="arg">event argument</param>
		public void Event(string name, string arg)
		{
			// Event("step", "3") records the line timestamp|step|3.
			Event(string.Format("{0}|{1}", name, arg));
		}

		/// <summary>
		/// Record event with timestamp
		/// </summary>
		/// <param name="name">event name</param>
		/// <param name="arg">event argument</param>
		public void Event(string name, long arg)
		{
			Event(string.Format("{0}|{1}", name, arg));
		}
	}

	/// <summary>
	/// Table V2 clientID, baggage
	/// </summary>
	public class Table2 : Table
	{
		public Dictionary<string, string> Context { get; } = new Dictionary<string, string>();

		public Table2(string name, string sid, string cid, IStorage storage) : base(name, 2, storage, sid, cid)
		{ }

		/// <summary>
		/// Record event with timestamp
		/// </summary>
		/// <param name="name">event name</param>
		public void Record(string name)
		{
			long timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			var b = new StringBuilder(256);
			// Line format is milliseconds since the Unix epoch, a bar, the name, then each Context
			// key and value, each preceded by a bar.
			b.Append(timestamp); b.Append('|');
			b.Append(name);
			WriteContext(b);
			b.Append('\n');
			Data.Add(b.ToString());
			if (Data.Count > BatchSize)
				Send();
		}

		/// <summary>
		/// Record event with timestamp
		/// </summary>
		/// <param name="name">event name</param>
		/// <param name="parameters">parameters pairs</param>
		public void Record(string name, params string[] parameters)
		{
			// Parameters are joined with bars before the context, so Record("x", "k", "v") stores
			// timestamp|x|k|v followed by the context.
			var b = new StringBuilder(256);
			b.Append(name);
			foreach (var p in parameters)
			{
				b.Append('|');
				b.Append(p);
			}
			Record(b.ToString());
		}

		/// <summary>
		/// Record event with timestamp
		/// </summary>
		/// <param name="name">event name</param>
		/// <param name="parameters">parameters enumeration</param>
		public void Record(string name, IEnumerable<string> parameters)
		{
			Record(name, parameters.ToArray());
		}

		/// <summary>
		/// Record event with timestamp
		/// </summary>
		/// <param name="name">event name</param>
		/// <param name="parameters">parameters pairs</param>
		public void Record(string name, IEnumerable<KeyValuePair<string, string>> parameters)
		{
			var list = new List<string>();
			foreach (var p in parameters)
			{
				list.Add(p.Key);
				list.Add(p.Value);
			}
			Record(name, list.ToArray());
		}

		private void WriteContext(StringBuilder sb)
		{
			foreach(var p in Context)
			{
				sb.Append('|');
				sb.Append(p.Key);
				sb.Append('|');
				// A null context value is written as empty text, keeping key and value positions
				// aligned.
				sb.Append(p.Value != null ? p.Value : string.Empty);
			}
		}
	}
}
