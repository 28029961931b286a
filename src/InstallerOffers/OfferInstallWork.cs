namespace InstallerOffers
{
	internal class OfferInstallWork: Core.IWorkUnit
	{
		private readonly Offer.Item Item;

		public OfferInstallWork(Offer.Item item)
		{
			this.Item = item;
		}

		public void Run(Utilities.Configuration config)
		{
			// Runs after setup, once for each offer the user accepted.
			this.Item.Accept();
		}
	}
}
