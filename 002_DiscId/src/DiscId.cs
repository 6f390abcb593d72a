using System;
using System.IO;
using System.Linq;
using System.Text;

namespace DiscId {
	/// <summary>
	/// Computes the Windows DVD disc id of a DVD folder or a DVD ISO image.
	/// </summary>
	public static class DiscId {
		private const ulong POLYNOMIAL = 0x92C64265D32139A4;
		private static readonly ulong[] crcTable = MakeTable();

		/// <summary>
		/// CRC-64 over the VIDEO_TS file list (creation time, size and name of each file, in
		/// ordinal name order), then the first 64K of VIDEO_TS.IFO and of VTS_01_0.IFO.
		/// </summary>
		public static long GetDiscId(string path) {
			using (IFileInfoGetter disc = Directory.Exists(path) ? (IFileInfoGetter)new FileSystemFileInfoGetter(path) : new ISOFileInfoGetter(path)) {
				if (!disc.DirectoryExists("VIDEO_TS")) {
					throw new InvalidDataException(path + " holds no VIDEO_TS folder.");
				}
				ulong crc = 0xFFFFFFFFFFFFFFFF;
				var files = disc.DirectoryGetFiles("VIDEO_TS").Select(f => new { Path = f, Info = disc.GetFileInfo(f) }).OrderBy(f => f.Info.Name, StringComparer.Ordinal).ToList();
				foreach (var file in files) {
					crc = Crc(crc, BitConverter.GetBytes(file.Info.CreationTime.ToFileTimeUtc()), 8);
					crc = Crc(crc, BitConverter.GetBytes(file.Info.Size), 4);
					byte[] name = Encoding.ASCII.GetBytes(file.Info.Name + "\0");
					crc = Crc(crc, name, name.Length);
				}
				foreach (string ifo in new string[] { "VIDEO_TS.IFO", "VTS_01_0.IFO" }) {
					var file = files.FirstOrDefault(f => f.Info.Name == ifo);
					if (file == null) {
						throw new FileNotFoundException(ifo + " is missing from " + path + ".");
					}
					byte[] buffer = new byte[65536];
					int read = 0, chunk;
					using (Stream stream = disc.OpenFile(file.Path)) {
						while (read < buffer.Length && (chunk = stream.Read(buffer, read, buffer.Length - read)) > 0) {
							read += chunk;
						}
					}
					crc = Crc(crc, buffer, read);
				}
				return (long)crc;
			}
		}

		private static ulong Crc(ulong crc, byte[] data, int length) {
			for (int i = 0; i < length; i++) {
				crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc;
		}

		private static ulong[] MakeTable() {
			ulong[] table = new ulong[256];
			for (ulong i = 0; i < 256; i++) {
				ulong crc = i;
				for (int bit = 0; bit < 8; bit++) {
					crc = (crc & 1) != 0 ? (crc >> 1) ^ POLYNOMIAL : crc >> 1;
				}
				table[i] = crc;
			}
			return table;
		}
	}
}
