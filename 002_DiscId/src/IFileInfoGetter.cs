using System;
using System.IO;

namespace DiscId {
	/// <summary>
		/// Provides an internal access to files on the Disc
		/// </summary>
	public interface IFileInfoGetter : IDisposable {
		bool DirectoryExists(string Path);
		string[] DirectoryGetFiles(string Path);
		/// <summary>
		/// Gives the name, size and creation time of one file.
		/// </summary>
		dvdid_fileinfo GetFileInfo(string FileName);
		Stream OpenFile(string FileName);
	}
}
