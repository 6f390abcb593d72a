/*
 * Plays the host in miniature. It loads the plug-in assembly by name and starts each of its
 * BasePlugin types against one Kernel. For each path it then builds a bare Movie, lets every
 * registered factory that supports it fill the Movie in, and prints the fields. Plug-ins are
 * started first because their factories are only in the Kernel once Init has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using MediaBrowser.Library.Entities;
using MediaBrowser.Library.Plugins;
using MediaBrowser.Library.Providers;

namespace PluginExample
{
	/// <summary>
	/// Does Media Browser's part and no more: starts the plug-in in a kernel, then has the kernel's
	/// metadata providers fill a Movie for each DVD folder or ISO image given, and prints it.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			MediaBrowser.Library.Kernel.Kernel kernel = new MediaBrowser.Library.Kernel.Kernel();
			foreach (Type type in Assembly.Load("DVDProfiler_MediaBrowser_Plugin").GetTypes().Where(t => typeof(BasePlugin).IsAssignableFrom(t)))
			{
				((BasePlugin)Activator.CreateInstance(type)).Init(kernel);
			}

			foreach (string path in args)
			{
				Movie movie = new Movie();
				// An MD5 hash is 16 bytes, exactly what the Guid constructor takes, so the same
				// path gives the same Id on every run.
				movie.Id = new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(path)));
				// Trimming first matters: "/mnt/dvd/" would give an empty name, and "/mnt/dvd"
				// gives "dvd".
				movie.Name = Path.GetFileName(path.TrimEnd('/'));
				movie.VideoFiles.Add(path);
				foreach (MetadataProviderFactory factory in kernel.MetadataProviderFactories.Where(f => f.Supports(movie)))
				{
					BaseMetadataProvider provider = factory.Construct();
					provider.Item = movie;
					// A provider that reports nothing to refresh is never fetched, and the Movie
					// keeps the values built above.
					if (provider.NeedsRefresh())
						provider.Fetch();
				}

				Console.WriteLine(path);
				Console.WriteLine("  Name: " + movie.Name);
				Console.WriteLine("  Overview: " + movie.Overview);
				Console.WriteLine("  Images: " + movie.PrimaryImagePath + " " + movie.SecondaryImagePath);
				// Lists no provider filled stay null, so an empty list stands in and the label
				// prints with nothing after it.
				Console.WriteLine("  Actors: " + string.Join(", ", (movie.Actors ?? new List<Actor>()).Select(a => a.Name + " as " + a.Role)));
				Console.WriteLine("  Directors: " + string.Join(", ", movie.Directors ?? new List<string>()));
				Console.WriteLine("  Writers: " + string.Join(", ", movie.Writers ?? new List<string>()));
				Console.WriteLine("  Running time: " + movie.RunningTime + ", year: " + movie.ProductionYear + ", rating: " + movie.MpaaRating);
			}
		}
	}
}
