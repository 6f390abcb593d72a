using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DVDProfiler_MediaBrowser_Plugin;
using MediaBrowser.Library.Configuration;
using MediaBrowser.Library.Entities;
using MediaBrowser.Library.Kernel;
using MediaBrowser.Library.Plugins;
using MediaBrowser.Library.Providers;
using Xunit;

/// <summary>
/// Starts the plug-in once, as the host does, over its own plug-in folder and a DVD Profiler
/// collection of its own.
/// </summary>
public class PluginFixture
{
	public string Root = Path.Combine(Path.GetTempPath(), "PluginTests-" + Guid.NewGuid());
	public Kernel Kernel = new Kernel();

	public PluginFixture()
	{
		// Run once by hand, with this process's HOME, the stand-in records its folder in the registry.
		Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dvdpro.exe")).WaitForExit();
		// The stand-in that the plug-in runs takes its collection from HOME, which this process no longer reads.
		string home = Path.Combine(Root, "home"), images = Path.Combine(home, "DVD Profiler", "Databases", "Default", "Images");
		Environment.SetEnvironmentVariable("HOME", home);
		Directory.CreateDirectory(images);
		File.WriteAllText(Path.Combine(images, "FILMf.jpg"), "front");
		File.WriteAllText(Path.Combine(images, "FILMb.jpg"), "back");
		File.WriteAllText(Path.Combine(images, "..", "Collection.xml"), "<Collection>" +
			"<DVD><ID>FILM</ID><Title>Film</Title><Overview>About it.</Overview><RunningTime>104</RunningTime><ProductionYear>2005</ProductionYear><Rating>PG</Rating>" +
			"<Discs><Disc><DescriptionSideA>Feature</DescriptionSideA><DiscIDSideA>" + Id(1) + "</DiscIDSideA></Disc></Discs>" +
			"<Actors><Actor FirstName=\"Ann\" MiddleName=\"\" LastName=\"Lee\" Role=\"Kate\" /></Actors>" +
			"<Credits><Credit FirstName=\"Bob\" MiddleName=\"J.\" LastName=\"Ray\" CreditSubtype=\"Director\" /><Credit FirstName=\"Cy\" MiddleName=\"\" LastName=\"Fox\" CreditSubtype=\"Writer\" />" +
			"<Credit FirstName=\"Di\" MiddleName=\"\" LastName=\"Oz\" CreditSubtype=\"Producer\" /></Credits></DVD>" +
			"<DVD><ID>SET</ID><Title>Set</Title><Discs><Disc><DescriptionSideA>One</DescriptionSideA><DiscIDSideA>" + Id(2) + "</DiscIDSideA></Disc>" +
			"<Disc><DescriptionSideA>Two</DescriptionSideA><DiscIDSideA>" + Id(3) + "</DiscIDSideA></Disc></Discs></DVD>" +
			"<DVD><ID>FLIP</ID><Title>Flip</Title><Discs><Disc><DescriptionSideA>Wide</DescriptionSideA><DiscIDSideA>0000000000000001</DiscIDSideA>" +
			"<DescriptionSideB>Full</DescriptionSideB><DiscIDSideB>" + Id(4) + "</DiscIDSideB></Disc></Discs></DVD></Collection>");

		// Set before Init because the stub PluginConfiguration fixes its file path from this value
		// in its constructor.
		ApplicationPaths.AppPluginPath = Path.Combine(Root, "Plugins");
		Directory.CreateDirectory(ApplicationPaths.AppPluginPath);
		// The stub's Bind matches child elements by field name and ignores the root's name, so
		// only the option named DVDProfilerImageCache is set here.
		File.WriteAllText(Path.Combine(ApplicationPaths.AppPluginPath, "DVDProfiler_MediaBrowser_Plugin.xml"),
			"<PluginOptions><DVDProfilerImageCache>" + images + "</DVDProfilerImageCache></PluginOptions>");
		foreach (Type type in typeof(MyStrings).Assembly.GetTypes().Where(t => typeof(BasePlugin).IsAssignableFrom(t)))
			((BasePlugin)Activator.CreateInstance(type)).Init(Kernel);
	}

	public string Dvd(int variant)
	{
		return DiscIdTests.MakeDvd(Path.Combine(Root, "dvd" + variant), variant);
	}

	/// <summary>
	/// X16 gives the 16 upper-case hex digits the collection uses. A later Dvd(variant) rewrites
	/// identical files and times, so the ids still match.
	/// </summary>
	string Id(int variant)
	{
		return DiscId.DiscId.GetDiscId(Dvd(variant)).ToString("X16");
	}

	public BaseMetadataProvider Provider(string path)
	{
		Movie movie = new Movie { Id = Guid.NewGuid(), Name = "as it was" };
		movie.VideoFiles.Add(path);
		BaseMetadataProvider provider = Kernel.MetadataProviderFactories.Single().Construct();
		provider.Item = movie;
		return provider;
	}

	public Movie Fetch(string path)
	{
		BaseMetadataProvider provider = Provider(path);
		Assert.True(provider.NeedsRefresh());
		provider.Fetch();
		Assert.False(provider.NeedsRefresh());
		return (Movie)provider.Item;
	}
}

/// <summary>
/// xUnit builds one PluginFixture for every test here, so all tests share its Kernel, folders and
/// the plug-in's output files.
/// </summary>
public class PluginTests : IClassFixture<PluginFixture>
{
	PluginFixture plugin;

	public PluginTests(PluginFixture fixture)
	{
		plugin = fixture;
	}

	[Fact]
	public void InitRegistersProviderAndStringsAndEmbedsLibraries()
	{
		Assert.True(plugin.Kernel.MetadataProviderFactories.Single().Supports(new Video()));
		Assert.IsType<MyStrings>(plugin.Kernel.StringData.Data.Single());
		foreach (string library in new[] { "DiscId.dll", "DiscUtils.dll" })
		{
			string copy = Path.Combine(plugin.Root, library);
			// Each library is a gzip resource inside the plug-in. The extracted copy must match
			// the one beside the tests byte for byte.
			LibraryLoader.Extract("DVDProfiler_MediaBrowser_Plugin." + library + ".gz", copy);
			Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, library)), File.ReadAllBytes(copy));
		}
	}

	[Fact]
	public void NoDvdNeedsNoRefresh()
	{
		string file = Path.Combine(plugin.Root, "film.avi");
		File.WriteAllText(file, "no DVD");
		Assert.False(plugin.Provider(file).NeedsRefresh());
	}

	[Fact]
	public void FoundDiscGetsItsMetadataAndCovers()
	{
		Movie movie = plugin.Fetch(plugin.Dvd(1));
		Assert.Equal("Film", movie.Name);
		Assert.Equal("About it.", movie.Overview);
		Assert.Equal("Ann Lee as Kate", string.Join(",", movie.Actors.Select(a => a.Name + " as " + a.Role)));
		// A middle name is kept when present, an empty one adds no space, and the Producer credit
		// reaches neither list.
		Assert.Equal(new[] { "Bob J. Ray" }, movie.Directors);
		Assert.Equal(new[] { "Cy Fox" }, movie.Writers);
		Assert.Equal(new int?[] { 104, 2005 }, new[] { movie.RunningTime, movie.ProductionYear });
		Assert.Equal("PG", movie.MpaaRating);
		// The covers FILMf and FILMb must come back as copies in the plug-in's cache, named by the
		// movie's Id with Front and Back.
		string cache = Path.Combine(ApplicationPaths.AppPluginPath, "DVDProfiler", "ImageCache", movie.Id.ToString());
		Assert.Equal(new[] { cache + ".Front.jpg", cache + ".Back.jpg" }, new[] { movie.PrimaryImagePath, movie.SecondaryImagePath });
		Assert.Equal("frontback", File.ReadAllText(movie.PrimaryImagePath) + File.ReadAllText(movie.SecondaryImagePath));
	}

	[Fact]
	public void DiscOfSetAndSideBGetTheirDescriptions()
	{
		Assert.Equal("Set-Two", plugin.Fetch(plugin.Dvd(3)).Name);
		Assert.Equal("Flip - Full", plugin.Fetch(plugin.Dvd(4)).Name);
	}

	[Fact]
	public void MissingDiscIsListed()
	{
		string dvd = plugin.Dvd(5);
		Assert.Equal("as it was", plugin.Fetch(dvd).Name);
		// Dvd(5) is absent from the collection, so its id and path are logged. Single requires
		// exactly that one line.
		Assert.EndsWith(":" + DiscId.DiscId.GetDiscId(dvd).ToString("X16") + "\t" + dvd,
			File.ReadAllLines(Path.Combine(ApplicationPaths.AppPluginPath, "DVDProfiler", "MissingDiscId.Txt")).Single());
	}

	[Fact]
	public void StringsFileKeepsEditsOfItsVersionOnly()
	{
		string file = Path.Combine(plugin.Root, "strings.xml");
		// The first call writes the defaults. An edit survives reloading while the version stays
		// 1.0000, but once the version is lowered to 0.9, reloading returns the default text.
		MyStrings.FromFile(file);
		File.WriteAllText(file, File.ReadAllText(file).Replace("Options for", "Edited"));
		Assert.StartsWith("Edited", MyStrings.FromFile(file).DVDProfile_MediaBrowser_PluginOptionsDesc);
		File.WriteAllText(file, File.ReadAllText(file).Replace("1.0000", "0.9"));
		Assert.StartsWith("Options for", MyStrings.FromFile(file).DVDProfile_MediaBrowser_PluginOptionsDesc);
	}
}
