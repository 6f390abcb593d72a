/*
 * Reads a disc image through DiscUtils, using a UDF reader when one is detected and an ISO 9660
 * reader otherwise, and serves directory listings, file details and file streams through
 * IFileInfoGetter. The constructor opens the image stream, which the reader uses and Dispose
 * closes after disposing the reader.
 */
using System;
using System.IO;
using DiscUtils;
using DiscUtils.Iso9660;
using DiscUtils.Udf;

namespace DiscId {
    internal class ISOFileInfoGetter : IFileInfoGetter {
		private DiscFileSystem cd;
		private FileStream isoStream;
		public ISOFileInfoGetter(string ISOFile) {
			this.isoStream = new FileInfo(ISOFile).OpenRead();
			try {
				if (UdfReader.Detect(this.isoStream)) {
					this.cd = new DiscUtils.Udf.UdfReader(this.isoStream);
				} else {
					this.cd = new CDReader(this.isoStream, true);
				}
			} catch {
				// A file that no reader takes is closed before the error goes on.
				this.isoStream.Close();
				throw;
			}
		}

		public void Dispose() {
			this.cd.Dispose();
			this.isoStream.Close();
		}

		public bool DirectoryExists(string Path) {
			return this.cd.DirectoryExists(Path);
		}

		public string[] DirectoryGetFiles(string path) {
			string[] files = this.cd.GetFiles(path);
			for(int i=0; i<files.Length; i++) {
				// Drops an ISO 9660 version suffix like ';1'.
				files[i] = files[i].Split(';')[0];
			}
			return files;
		}

		public dvdid_fileinfo GetFileInfo(string FileName) {
			DiscFileInfo finfo = this.cd.GetFileInfo(FileName);
			dvdid_fileinfo file = new dvdid_fileinfo();
			file.CreationTime = finfo.CreationTimeUtc;
			file.Size = (uint)finfo.Length;
			// The name loses its version suffix and is uppercased, so "video_ts.ifo;1" becomes
			// "VIDEO_TS.IFO".
			file.Name = finfo.Name.Split(';')[0].ToUpper();
			return file;
		}

		public System.IO.Stream OpenFile(string FileName) {
            Console.WriteLine(FileName);
			return this.cd.OpenFile(FileName, FileMode.Open);
		}
	}
}
