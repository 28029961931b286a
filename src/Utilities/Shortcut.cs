using System;
using System.IO;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// Writes a shell link (.lnk) file in the Shell Link binary format: header, link info with the
    /// target's local path, then the description and the working directory as Unicode strings.
    /// </summary>
    public class Shortcut
    {
        public string Link { get; set; }
        public string Description { get; set; }
        public string WorkDir { get; set; }

        private const int HasLinkInfo = 0x02, HasName = 0x04, HasWorkingDir = 0x10, IsUnicode = 0x80;
        private static readonly Guid LinkClsid = new Guid("00021401-0000-0000-C000-000000000046");

        public void Create(string path)
        {
            int flags = HasLinkInfo | IsUnicode;
            if (!string.IsNullOrEmpty(Description))
                flags |= HasName;
            if (!string.IsNullOrEmpty(WorkDir))
                flags |= HasWorkingDir;

            using (var w = new BinaryWriter(File.Create(path)))
            {
                // header
                w.Write(0x4C);
                w.Write(LinkClsid.ToByteArray());
                w.Write(flags);
                w.Write(0x20);          // FILE_ATTRIBUTE_ARCHIVE
                w.Write(new byte[24]);  // creation, access, write times
                w.Write(0);             // file size
                w.Write(0);             // icon index
                w.Write(1);             // SW_SHOWNORMAL
                w.Write(new byte[12]);  // hot key, reserved

                // link info: volume id of a fixed drive, the local base path, an empty suffix
                byte[] basePath = Encoding.Default.GetBytes(Link + "\0");
                const int headerSize = 0x1C, volumeSize = 0x11;
                w.Write(headerSize + volumeSize + basePath.Length + 1);
                w.Write(headerSize);
                w.Write(1);             // VolumeIDAndLocalBasePath
                w.Write(headerSize);
                w.Write(headerSize + volumeSize);
                w.Write(0);
                w.Write(headerSize + volumeSize + basePath.Length);
                w.Write(volumeSize);
                w.Write(3);             // DRIVE_FIXED
                w.Write(0);             // serial number
                w.Write(0x10);          // label offset
                w.Write((byte)0);       // empty label
                w.Write(basePath);
                w.Write((byte)0);

                if ((flags & HasName) != 0)
                    WriteString(w, Description);
                if ((flags & HasWorkingDir) != 0)
                    WriteString(w, WorkDir);
                w.Write(0);             // terminal block
            }
        }

        private static void WriteString(BinaryWriter w, string str)
        {
            w.Write((ushort)str.Length);
            w.Write(Encoding.Unicode.GetBytes(str));
        }
    }
}
