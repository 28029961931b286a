using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using System;

using Utilities;
using JSon = Utilities.JSon;

namespace Core
{
    public class Report : IWorkUnit, ISender
    {
        private readonly Uri Url;

        /// <summary>
        /// A new message is built on every read, because an HttpRequestMessage can be sent only
        /// once. Each send carries the current Data.
        /// </summary>
        public HttpRequestMessage Request
        {
            get
            {
                var res = new HttpRequestMessage(HttpMethod.Put, Url);

                var json = new JSon.Value(Data);
                res.Content = new StringContent(json.ToString(), Encoding.UTF8, "application/json");
                return res;
            }
        }

        private readonly Dictionary<string, JSon.Value> Data = new Dictionary<string, JSon.Value>();

        public Report(Uri url)
        {
            Url = url;
        }

        /// <summary>
        /// Setting an existing name again replaces its earlier value.
        /// </summary>
        public void Set(string name, JSon.Value value)
        {
            Data[name] = value;
        }

        public void Run(Configuration config)
        {
            try
            {
                // An empty report is never sent. Only AggregateException is swallowed here, so
                // other exceptions reach the caller.
                if (Data.Count > 0)
                    Http.Send(this);
            }
            catch(AggregateException) { }
        }

        public Task ReceiveResponseAsync(HttpResponseMessage res)
        {
            return Task.FromResult(true);
        }

        public void SetRequest(HttpRequestMessage req) { }
    }
}
