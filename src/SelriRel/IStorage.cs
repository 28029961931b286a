using System.Threading.Tasks;

namespace SelriRel
{
	/// <summary>
	/// Target of the event batches of a table
	/// </summary>
	public interface IStorage
	{
		void Send(string data);

		Task SendAsync(string data);
	}
}
