/*
 * Builds small DVD folders whose disc id is fixed by their bytes, sizes and file times. It checks
 * that a folder, and UDF and ISO 9660 images made from it, all give one known id, and that paths
 * holding no DVD throw.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class DiscIdTests
{
	/// <summary>
	/// Makes a DVD folder whose VOB is 1000 + variant bytes long, each file created 2005-06-07 08:09:10 UTC.
	/// </summary>
	public static string MakeDvd(string folder, int variant)
	{
		Directory.CreateDirectory(Path.Combine(folder, "VIDEO_TS"));
		// VIDEO_TS.IFO is longer than the 65536 bytes the id reads, so only its head counts. The
		// VOB's length is all that variant changes, and since sizes are hashed, each variant gets
		// its own id.
		byte[] videoTs = new byte[70000], vts = new byte[3000], vob = new byte[1000 + variant];
		for (int i = 0; i < videoTs.Length; i++) videoTs[i] = (byte)(i % 251);
		for (int i = 0; i < vts.Length; i++) vts[i] = (byte)(7 * i);
		for (int i = 0; i < vob.Length; i++) vob[i] = 0x55;
		foreach (var file in new[] { Tuple.Create("VIDEO_TS.IFO", videoTs), Tuple.Create("VTS_01_0.IFO", vts), Tuple.Create("VTS_01_1.VOB", vob) })
		{
			string path = Path.Combine(folder, "VIDEO_TS", file.Item1);
			File.WriteAllBytes(path, file.Item2);
			// Both times are set so the hashed time is the same whichever one is reported for the
			// folder or for an image made from it.
			File.SetLastWriteTimeUtc(path, new DateTime(2005, 6, 7, 8, 9, 10, DateTimeKind.Utc));
			File.SetCreationTimeUtc(path, new DateTime(2005, 6, 7, 8, 9, 10, DateTimeKind.Utc));
		}
		return folder;
	}

	static string Temp(string name)
	{
		return Path.Combine(Path.GetTempPath(), "DiscIdTests-" + Guid.NewGuid(), name);
	}

	[Fact]
	public void FolderGivesKnownId()
	{
		Assert.Equal(0x5B7CC5FECC9CB7A5, DiscId.DiscId.GetDiscId(MakeDvd(Temp("dvd"), 0)));
	}

	[Fact]
	public void UdfAndIso9660ImagesGiveTheFolderId()
	{
		string folder = MakeDvd(Temp("dvd"), 0);
		foreach (string options in new[] { "-udf ", "" })
		{
			string image = folder + ".iso";
			// Needs genisoimage on the PATH. The same image name is written twice, first with UDF
			// added, then as plain ISO 9660.
			Process.Start("genisoimage", "-quiet " + options + "-o \"" + image + "\" \"" + folder + "\"").WaitForExit();
			Assert.Equal(0x5B7CC5FECC9CB7A5, DiscId.DiscId.GetDiscId(image));
		}
	}

	[Fact]
	public void NoDvdThrows()
	{
		string folder = Temp("empty");
		Directory.CreateDirectory(folder);
		File.WriteAllText(folder + ".txt", "no image");
		Assert.ThrowsAny<Exception>(() => DiscId.DiscId.GetDiscId(folder));
		Assert.ThrowsAny<Exception>(() => DiscId.DiscId.GetDiscId(folder + ".txt"));
	}
}
