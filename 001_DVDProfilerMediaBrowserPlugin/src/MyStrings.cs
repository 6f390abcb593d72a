/*
 * Holds the plugin's localizable strings bound to an XML file. If the stored Version differs from
 * VERSION, the file is deleted and bound again from a fresh instance holding the built-in text.
 */
using System;
using System.Linq;
using System.IO;
using MediaBrowser.Library.Logging;
using MediaBrowser.Library.Persistance;
using MediaBrowser.Library.Localization;

namespace DVDProfiler_MediaBrowser_Plugin
{
	[Serializable]
	public class MyStrings : LocalizedStringData
	{
		private const string VERSION = "1.0000";


		public string DVDProfile_MediaBrowser_PluginOptionsDesc = "Options for the DVDProfile_MediaBrowser_Plugin Plug-in.";
		public string DVDProfile_MediaBrowser_PluginTestOptionDesc = "This option is for the DVDProfile_MediaBrowser_Plugin Plug-in.";


		public MyStrings()
		{
			Version = VERSION;
		}

		public static MyStrings FromFile(string file)
		{
			MyStrings strings = new MyStrings();
			XmlSettings<MyStrings>.Bind(strings, file);

			Logger.ReportInfo("Using String Data from " + file);

			// A version mismatch discards any user edits in the file.
			if (VERSION != strings.Version)
			{
				File.Delete(file);
				strings = new MyStrings();
				XmlSettings<MyStrings>.Bind(strings, file);
			}

			return strings;
		}
	}
}
