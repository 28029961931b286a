/*
 * Decides after installation whether the offer step takes part. When it is enabled and both
 * MIDEVIO assemblies load from the install directory, it creates the offer page and places the
 * offer system first in the work list, ahead of the existing work.
 */
using CydeTor;
using Core;
using Core.Installer;

using System.IO;

namespace GalvaRel {
	internal class Completion: ICompletion {
		/// <summary>
		/// True only after Initialize has created Page.
		/// </summary>
		public bool IsActive { get { return Page != null; } }
		public AlbumPage Page { get; set; }

		public void Initialize(Utilities.Configuration config) {
			Properties properties = new Properties(config);
			if (properties.NoMIDEVIO) {
				return;
			}
			string installDir = properties.InstallDir;
			if (string.IsNullOrEmpty(installDir)) {
				return;
			}
			Config midevio = CydeTor.MIDEVIO.GetConfig(Path.Combine(installDir, "MIDEVIO.dll"));
			MIDEVIOView view = CydeTor.MIDEVIOView.Create(Path.Combine(installDir, "MIDEVIO.View.dll"));
			if (midevio != null && view != null) {
				OfferSystem system = new OfferSystem(midevio, view);
				Page = new OfferPage(config, system);
				// The property initializer has already set Work, so the offer installs are listed
				// before the app start work. Calling Initialize again would nest another list.
				Work = new WorkList(new IWorkUnit[] { system, Work });
			}
		}

		public IWorkUnit Work { get; private set; } = new StartInstallAppWork();
	}
}
