using System;

namespace Core.Installer
{
	internal class OSInfo
	{
		private static OSInfo current;
		public static OSInfo Current
		{
			get
			{
				if (current == null)
					current = new OSInfo();
				return current;
			}
		}

		public Version Version { get; }
		public bool Is64Bit { get; }
		public string Arch {
			get { return Is64Bit ? "amd64" : "x86"; }
		}

		private OSInfo()
		{
			Version = Environment.OSVersion.Version;
			Is64Bit = Environment.Is64BitOperatingSystem;
		}
	}
}
