/*
 * Two IStorage targets for event batches: RemoteStorage posts each batch as an HTTP POST body
 * through one static HttpClient and skips posting while that client is null, and ConsoleStorage
 * prints it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace SelriRel
{
	/// <summary>
	/// SCS Server
	/// </summary>
	public class RemoteStorage : IStorage
	{
		public static HttpClient Client { get; set; }
		public Uri Url { get; }

		public RemoteStorage(Uri url)
		{
			Url = url;
		}

		public void Send(string data)
		{
			// Blocks the caller until the post completes; running on the thread pool keeps the
			// await from resuming on the caller's context.
			Task.Run(() => SendAsync(data)).Wait();
		}

		public async Task SendAsync(string data)
		{
			// With no shared client set, sending quietly does nothing.
			if (Client == null)
				return;
			var content = new StringContent(data);
			// The response is only disposed; its status is not checked.
			using (var resp = await Client.PostAsync(Url, content))
			{ }
		}
	}

	/// <summary>
	/// Write events to console
	/// </summary>
	public class ConsoleStorage : IStorage
	{
		public void Send(string data)
		{
			Console.Write(data);
		}

		public Task SendAsync(string data)
		{
			Console.Write(data);
			return Task.FromResult(0);
		}
	}
}
