/*
 * Holds the one user setting, the folder where cover images are read, defaulting to the
 * Databases\Default\Images path under the user's Personal folder. MyPlugin appends "\" plus the
 * DVD ID and "f.jpg" or "b.jpg".
 */
using System;
using System.IO;
using MediaBrowser.Library.Plugins;
using MediaBrowser.Library.Plugins.Configuration;
using MediaBrowser.Library.Persistance;
using MediaBrowser.Library.Logging;
using MediaBrowser.Library.Configuration;
using MediaBrowser.Library.Localization;

namespace DVDProfiler_MediaBrowser_Plugin
{
  /// <summary>
  /// Options for the Plugin.
  /// </summary>
  public class PluginOptions : PluginConfigurationOptions
  {
		/// <summary>
		/// The label text is shown next to this setting in the configuration screen.
		/// </summary>
		[LabelAttribute("DVD Profiler image cache Path:")]
    public string DVDProfilerImageCache =
        Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\DVD Profiler\Databases\Default\Images";
  }
}
