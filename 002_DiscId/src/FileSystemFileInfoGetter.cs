/*
 * Answers DiscId's questions about a DVD folder on disk by joining every path to the folder given
 * at construction. It reports names upper-cased, creation times in UTC and sizes cut to 32 bits.
 */
using System;
using System.IO;

namespace DiscId {
	/// <summary>
	/// Provides access to the files of a DVD folder, the folder that holds VIDEO_TS.
	/// </summary>
	internal class FileSystemFileInfoGetter : IFileInfoGetter {
		private string root;
		public FileSystemFileInfoGetter(string Folder) {
			this.root = Folder;
		}

		public void Dispose() {
		}

		public bool DirectoryExists(string Path) {
			return Directory.Exists(System.IO.Path.Combine(this.root, Path));
		}

		public string[] DirectoryGetFiles(string Path) {
			return Directory.GetFiles(System.IO.Path.Combine(this.root, Path));
		}

		public dvdid_fileinfo GetFileInfo(string FileName) {
			FileInfo finfo = new FileInfo(Path.Combine(this.root, FileName));
			dvdid_fileinfo file = new dvdid_fileinfo();
			file.CreationTime = finfo.CreationTimeUtc;
			file.Size = (uint)finfo.Length;
			// Upper-casing lets DiscId's ordinal sort and its exact match on VIDEO_TS.IFO work for
			// lower-case file names.
			file.Name = finfo.Name.ToUpper();
			return file;
		}

		public Stream OpenFile(string FileName) {
			return File.OpenRead(Path.Combine(this.root, FileName));
		}
	}
}
