using System;
using System.Threading.Tasks;
using Utilities;

namespace Core.Installer
{
	/// <summary>
	/// Загружает и распаковывает дистрибутив
	/// </summary>
	public class InstallWork : IWorkUnit, IProgressUnit, IMessageUnit, IReadProgress
    {
        private long BytesDownload;
        
        private readonly string[] IgnorePackFiles;
        private const int BinMB = 1024*1024; // 1 MB = 2^20 B

        public event Action<double> ProgressChanged;
        public event Action<string> MessageChanged;

        public long? ContentLength { get; set; }
		
        public InstallWork()
        {
            IgnorePackFiles = null;
        }

        public InstallWork(string[] ignoreList)
        {
            IgnorePackFiles = ignoreList;
        }

		public void Run(Configuration config)
		{
            var u = new UriBuilder( config[ "urls.distr" ] );
			using (var distr = new Distributive( u.Uri, config["dir.install"] ))
			{
				try
				{
                    BytesDownload = 0;
                    distr.ReadProgress = this;
					distr.Installing += Distr_Installing;
                    distr.DownloadAsync().Wait();
                    EventsNode.Send("downloaded", "");
					distr.Install( IgnorePackFiles );
					config.SetMark("complete", true);
                    EventsNode.Send("complete", "");
				}
                catch (AggregateException ae)
                {
                    if (ae.InnerException is HttpException err)
                        throw new WorkException( AppText.Text["err.download"], err.Message );
                    throw new WorkException( AppText.Text["err.install"], ae.InnerException?.Message ?? ae.Message );
                }
				catch (Exception e)
				{
					throw new WorkException( AppText.Text["err.install"], e.Message );
				}
			}
		}

		void Distr_Installing(int current, int total)
		{
			string message = AppText.Text["pr.install"];
			if (total > 0)
			{
				CalcProgress((double)current / total, false);
				message += $" {current} / {total}";
			}
			MessageChanged?.Invoke(message);
		}

		private void CalcProgress( double progress, bool isDownload )
		{
			double pr;
			if ( isDownload )   // 0..70 %
				pr = progress * 0.70;
			else                // 70..100 %
				pr = progress * (1 - 0.70) + 0.70;

            ProgressChanged?.Invoke(pr);
		}

        public Task ReadedAsync( int bytes )
        {
            if ( ContentLength.HasValue && ContentLength.Value > 0 )
            {
                BytesDownload += bytes;
                double mb = BytesDownload / (double)BinMB;
                double mbTotal = ContentLength.Value / (double)BinMB;
                MessageChanged?.Invoke( AppText.Text["pr.download"] + 
                    $" {mb:F} / {mbTotal:F} MB" );

                CalcProgress( BytesDownload / (double)ContentLength.Value, true );
            }

            return Task.FromResult(0);       // returned value are not used.
        }
    }
}
