using System;

namespace DiscId {
	/// <summary>
	/// The name, size and creation time of one file, as the disc id takes them.
	/// </summary>
	public struct dvdid_fileinfo {
		public DateTime CreationTime;
		public uint Size;
		public string Name;
	}
}
