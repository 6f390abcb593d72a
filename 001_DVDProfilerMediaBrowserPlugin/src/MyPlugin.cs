/*
 * Fills in metadata for Video items from a DVD Profiler XML export. The provider gets a disc id
 * for the item's first video file, formats it as 16 uppercase hex digits, and looks for a matching
 * Disc node in the export, which is loaded once per process and shared by all instances. On a
 * match, Fetch copies the front and back covers into the plugin's image cache and sets the title
 * and overview; for a Movie it also sets cast, crew, running time, year and rating. On no match,
 * the id and file path are appended to MissingDiscId.Txt. The persisted disc id and fetch time
 * drive NeedsRefresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;
using System.Threading;
using MediaBrowser.Library;
using MediaBrowser.Library.Configuration;
using MediaBrowser.Library.Entities;
using MediaBrowser.Library.Kernel;
using MediaBrowser.Library.Logging;
using MediaBrowser.Library.Persistance;
using MediaBrowser.Library.Plugins;
using MediaBrowser.Library.Providers;
using MediaBrowser.Library.Providers.Attributes;
using Microsoft.Win32;
using System.Diagnostics;

namespace DVDProfiler_MediaBrowser_Plugin
{
	[SupportedType(typeof(Video))]
	class MyPlugin : BaseMetadataProvider 
	{
		/// <summary>
		/// Persisted so that NeedsRefresh can measure the age of the last fetch across restarts.
		/// </summary>
		[Persist]
		private DateTime lastFetched = DateTime.MinValue;

		private static string DVDProfilerPluginPath = Path.Combine(MediaBrowser.Library.Configuration.ApplicationPaths.AppPluginPath , "DVDProfiler");
    /// <summary>
    /// Serializes appends to the missing-id log across all provider instances in the process.
    /// </summary>
    private static object LogFileLock = new object();

    /// <summary>
    /// Zero means no id yet; once a nonzero id is stored and persisted, the discid getter never
    /// computes it again.
    /// </summary>
    [Persist]
    private long pdiscid;

	    public long discid
	    {
		    get
		    {
			    // Each IOException uses up one of three retries after a one-second wait. Any other
			    // exception is logged and returns 0 at once, leaving pdiscid at 0 so the next
			    // access tries again.
			    int retry = 3;

			    while (pdiscid == 0 && retry > 0)
			    {
				    try
				    {
					    pdiscid = DiscId.DiscId.GetDiscId(VideoFile);
				    }
				    catch (IOException ex)
				    {
					    System.Threading.Thread.Sleep(1000);
					    retry--;
				    }
				    catch (Exception ex)
				    {
					    Logger.ReportInfo(ex.Message);
					    return 0; //cannot get a disc ID
				    }
			    }

			    return pdiscid;
		    }
	    }

    /// <summary>
    /// Creates the cache folder on demand, so callers can copy into it without checking first.
    /// </summary>
    private string ImageCachePath
    {
      get
      {
        string p = Path.Combine(DVDProfilerPluginPath, "ImageCache");
        if (!Directory.Exists(p))
        {
          Directory.CreateDirectory(p);
        }
        return p;
      }
    }

    public override bool IsSlow
    {
      get { return false;  }
    }

		/// <summary>
		/// All data come from local files and a local export, so no network is needed.
		/// </summary>
		public override bool RequiresInternet
    {
      get { return false; }
    }

    public override void Fetch()
    {
      // Set before any lookup, so a fetch that finds no id or no match still postpones the next
      // refresh by 30 days.
      lastFetched = DateTime.Now;
      if (Item is Video)
      {
        Video mb_movie = Item as Video;

        // Can we extract a disk id? 
        if (discid == 0l)
        {
          // cannot identify so don't bother searching 
          // return has nothing changed
          return;
        }
        Logger.ReportInfo("DVD fetching:" + VideoFile);

        // Can we match the DVD ID to a DVD Profiler record?
        if (DVDProfilerMovie != null)
        {
          // Load covers
          string Frontfile = Plugin.PluginOptions.Instance.DVDProfilerImageCache + @"\" + DVDProfilerMovie.SelectSingleNode("ID").InnerText + "f.jpg";
          // Cover names are the DVD node's ID text plus a suffix; an ID of "123" gives "123f.jpg"
          // and "123b.jpg" in the configured image folder.
          string Backfile = Plugin.PluginOptions.Instance.DVDProfilerImageCache + @"\" + DVDProfilerMovie.SelectSingleNode("ID").InnerText + "b.jpg";
          if (File.Exists(Frontfile))
          {
						// Locking on the shared type object keeps the exists-then-copy step from
						// running on two threads at once. An existing cached copy is kept, so a
						// changed source cover is not copied again.
						lock (typeof (BaseMetadataProvider))
						{
              string dest = Path.Combine(ImageCachePath, Item.Id.ToString() + ".Front.jpg");
              if (!File.Exists(dest))
              {
                File.Copy(Frontfile, dest, true);
              }
              Item.PrimaryImagePath = dest;
						}
          }
          if (File.Exists(Backfile))
          {
						lock (typeof(BaseMetadataProvider))
						{
						  string dest = Path.Combine(ImageCachePath, Item.Id.ToString() + ".Back.jpg");
						  if (!File.Exists(dest))
						  {
							  File.Copy(Backfile, dest, true);
						  }
						  Item.SecondaryImagePath = dest;
						}
          }

					// Populate the data


          // Title - The title displayed in media browser. 
          // If there are multiple discs do a lookup of 
          // the actual disc title. (Disk 1 - The. Title )
          foreach (XmlNode node in DVDProfilerMovie.SelectSingleNode("Discs"))
          {
            // Finds the Disc child whose side A or side B id equals this disc's id; both
            // comparisons are always evaluated.
            if (GetValueFromXML(node, "DiscIDSideA") == StrDiscId | GetValueFromXML(node, "DiscIDSideB") == StrDiscId)
            {
              // Found
              string OrgTitle = GetValueFromXML(DVDProfilerMovie, "Title");

              // Naming rule: on a two-sided disc the matched side's description is appended with "
              // - ", for example "Film - Extras". A one-sided disc in a multi-disc set gets "-"
              // with no spaces, for example "Film-Disc 2". A lone disc keeps the plain title. If
              // no Disc matches, Name is left unchanged.
              if (!string.IsNullOrEmpty( GetValueFromXML(node, "DiscIDSideB")))
              {
                if (GetValueFromXML(node, "DiscIDSideB") == StrDiscId)
                {
                  mb_movie.Name = GetValueFromXML(DVDProfilerMovie, "Title") + " - " + GetValueFromXML(node, "DescriptionSideB");
                }
                else
                {
                  mb_movie.Name = GetValueFromXML(DVDProfilerMovie, "Title") + " - " + GetValueFromXML(node, "DescriptionSideA");
                }
              }
              else
              {
                if (DVDProfilerMovie.SelectSingleNode("Discs").ChildNodes.Count > 1)
                {
                  mb_movie.Name = OrgTitle + "-" + GetValueFromXML(node, "DescriptionSideA");
                }
                else
                {
                  mb_movie.Name = OrgTitle;
                }
              }
              break;
            }
          }

          // Overview
          // get reads xml out
          mb_movie.Overview = GetValueFromXML(DVDProfilerMovie, "Overview"); 
          
          // if it is a movie object
          if (Item is Movie)
          {
            Movie mb_movieonly = Item as Movie;

            // Actors
            XmlNodeList actors_nodes = DVDProfilerMovie.SelectNodes("Actors/Actor");
            if (actors_nodes != null)
            {
              foreach (XmlNode node in actors_nodes)
              {
                if (mb_movieonly.Actors == null)
                  mb_movieonly.Actors = new List<Actor>();

                Actor actor = new Actor();

                // First and middle names are joined and trimmed, then the last name is added, so
                // "Ann", "" and "Lee" give "Ann Lee". Each Actor node must carry all four
                // attributes, or reading Value throws.
                actor.Name = (node.Attributes["FirstName"].Value + " " + node.Attributes["MiddleName"].Value).Trim() + " " + node.Attributes["LastName"].Value;
                actor.Role = node.Attributes["Role"].Value;
  
                mb_movieonly.Actors.Add(actor);
              }
            }

            // Crew
            foreach (XmlNode node in DVDProfilerMovie.SelectNodes("Credits/Credit"))
            {
              // Only the Director and Writer subtypes are kept; every other credit is skipped.
              if (node.Attributes["CreditSubtype"].Value == "Director")
              {
                if (mb_movieonly.Directors == null)
                  mb_movieonly.Directors = new List<string>();
                mb_movieonly.Directors.Add((node.Attributes["FirstName"].Value + " " + node.Attributes["MiddleName"].Value).Trim() + " " + node.Attributes["LastName"].Value);
              }

              if (node.Attributes["CreditSubtype"].Value == "Writer")
              {
                if (mb_movieonly.Writers == null)
                  mb_movieonly.Writers = new List<string>();
                mb_movieonly.Writers.Add((node.Attributes["FirstName"].Value + " " + node.Attributes["MiddleName"].Value).Trim() + " " + node.Attributes["LastName"].Value);
              }
            }
            // Runtime
            if (GetIntFromXML(DVDProfilerMovie, "RunningTime") != 0)
              mb_movieonly.RunningTime = GetIntFromXML(DVDProfilerMovie, "RunningTime");

            // Year
            if (GetIntFromXML(DVDProfilerMovie, "ProductionYear")  != 0)
              mb_movieonly.ProductionYear = GetIntFromXML(DVDProfilerMovie, "ProductionYear");

            // MPAA rating
            mb_movieonly.MpaaRating = GetValueFromXML(DVDProfilerMovie, "Rating");
          }
        }
        else
        {
          Logger.ReportInfo("DVD Id not found:" + StrDiscId);

          // Queue missing disk ids to check later. 
					string LogFilePath = Path.Combine(ApplicationPaths.AppPluginPath, "DVDProfiler");
					string LogFileName = Path.Combine(LogFilePath, "MissingDiscId.Txt");

        lock (LogFileLock)
        {
          var w = File.AppendText(LogFileName);
          // Each line holds the UTC short date and time, a colon, the hex disc id, a tab and the
          // video path.
          w.WriteLine(DateTime.Now.ToUniversalTime().ToShortDateString() + " " + DateTime.Now.ToUniversalTime().ToShortTimeString() + ":" + StrDiscId + "\t" + VideoFile);
          w.Close();
        }
        }
      }
    }

    #region Private Variables
    private string StrDiscId
    {
      get
      {
        // Renders the id as 16 uppercase hex digits, so 0x1A2B becomes "0000000000001A2B",
        // matching the format compared against DiscIDSideA and DiscIDSideB in the export.
        return Convert.ToString(discid, 16).PadLeft(16, '0').ToUpper();
      }
    }

    public override bool NeedsRefresh()
    {
      if (discid == 0)
      {
        // Can't detect a DVD ID, 
        return false;
      }
      else
      {
        // Days counts whole days only, so a refresh is due only after at least 31 full days.
        return ((DateTime.Now - lastFetched).Days > 30);
      }
    }

    private string VideoFile
    {
      get
      {
        // Only the first video file is used for the disc id; an item with no video files makes
        // First throw.
        return (Item as Video).VideoFiles.First();
      }
    }
    private bool IsDVDProfilerInstalled
    {
      get
      {

        return true;
      }
    }
    /// <summary>
    ///  Get the install path from the Registry
    /// </summary>
    private string DVDProfilerInstallPath
    {
      get
      {
        RegistryKey rkDVDPro;
        string sDVDProPath;

        // Checks the DVD profilers registry information to find its path
        rkDVDPro = Registry.CurrentUser.OpenSubKey("Software\\Invelos Software\\DVD Profiler");
        // The AppPath value is joined directly to "dvdpro.exe" when the export is built, so it
        // must end with a path separator. A missing key makes this line throw.
        sDVDProPath = rkDVDPro.GetValue("AppPath").ToString();
        rkDVDPro.Close();
        return sDVDProPath;
      }
    }
    

    /// <summary>
    /// Shared by every provider instance; the lock below makes sure the export is built and loaded
    /// only once.
    /// </summary>
    private static XmlDocument pDVDProfilerXMLDatabase = null;
    private static object DVDProfilerXMLDatabaseLock = new object();
    /// <summary>
    /// Property to lazyload the DVD Profiler XML Database
    /// </summary>
    private XmlDocument DVDProfilerXMLDatabase
    {

      get
      {
        lock (DVDProfilerXMLDatabaseLock)
        {
          if (pDVDProfilerXMLDatabase == null)
          {
						string LogFilePath = Path.Combine(ApplicationPaths.AppPluginPath, "DVDProfiler");
						string DVDProfilerFileName = Path.Combine(LogFilePath, "DVDProfilerXMLDatabase.xml");

            if (!Directory.Exists(LogFilePath))
            {
              Directory.CreateDirectory(LogFilePath);
            }

            // Check if XML file exists
            if (!File.Exists(DVDProfilerFileName) || new FileInfo(DVDProfilerFileName).LastWriteTime < new FileInfo(VideoFile).LastWriteTime)
            {
              // does not exist so create it.
              // By tempt creating command file
							string CmdFileName = Path.GetTempFileName();
							// A temporary command file tells the program to export the whole
							// collection to the plugin's file and then close.
							StreamWriter w = File.CreateText(CmdFileName);
							w.WriteLine("ExportXMLAll \"" + DVDProfilerFileName + "\"");
              w.WriteLine("close");
              w.Close();

              // execute the DVD Profiler process with the command file
							Process p = Process.Start(DVDProfilerInstallPath + "dvdpro.exe", "/CloseExisting /CommandFile=\"" + CmdFileName + "\"");

              // Polls once a second and blocks the caller, while holding the database lock, until
              // the export process exits.
              while (!p.HasExited)
              {
                System.Threading.Thread.Sleep(1000);
              }
              p.Close();

              File.Delete(CmdFileName); // cleanup our self
            }

            // Once loaded, the document is reused for the life of the process; later rewrites of
            // the file are not reread.
            pDVDProfilerXMLDatabase = new XmlDocument();

            pDVDProfilerXMLDatabase.Load(DVDProfilerFileName);
          }

          return pDVDProfilerXMLDatabase;
        }
      }
    }

    #region XML Helper Functions
    /// <summary>
    /// Get a string attribute from XML
    /// </summary>
    private string GetValueFromXML(XmlNode XmlData, string Path)
    {
      // Returns null for a null node, for a path with no match, or for an XPath error, which is
      // logged.
      if (XmlData == null) return null;

      try
      {
        if (XmlData.SelectSingleNode(Path) != null)
        {
          return XmlData.SelectSingleNode(Path).InnerText;
        }
      }
      catch (System.Exception ex)
      {
        Logger.ReportError(ex.Message);
      }

      return null;
    }
    /// <summary>
    /// Get an integer attribute from XML
    /// </summary>
    private short GetIntFromXML(XmlNode XmlData, string Path)
    {
      string strvalue = GetValueFromXML(XmlData, Path);

      try
      {
        // Convert.ToInt16 returns 0 for null. Text that isn't a number, or is outside the short
        // range, is caught and gives 0, so "136" gives 136 and "40000" gives 0.
        return Convert.ToInt16(strvalue);
      }
      catch
      {
        return 0;
      }
    }
    #endregion

    private XmlNode DVDProfilerMovie
    {
      get
      {
        if (pDVDProfilerMovie == null)
        {
          // Scans every Disc in the collection. A Disc's parent is Discs and its grandparent is
          // the DVD node that is returned. Only a hit is cached, so a miss repeats the scan on
          // every access.
          if (DVDProfilerXMLDatabase != null  && DVDProfilerXMLDatabase.HasChildNodes)
          {
            XmlNodeList discs = DVDProfilerXMLDatabase.SelectNodes("Collection/DVD/Discs/Disc");
            foreach (XmlNode n in discs)
            {
              if ((n.SelectSingleNode("DiscIDSideA") != null && n.SelectSingleNode("DiscIDSideA").InnerText == StrDiscId) |
                  (n.SelectSingleNode("DiscIDSideB") != null && n.SelectSingleNode("DiscIDSideB").InnerText == StrDiscId))
              {
                // Cached the results
                pDVDProfilerMovie = n.ParentNode.ParentNode;
                break;
              }
            }
          }
        }
        return pDVDProfilerMovie;
      }
    }
    private XmlNode pDVDProfilerMovie;

      #endregion
  }
}
