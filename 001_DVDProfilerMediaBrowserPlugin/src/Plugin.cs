/*
 * Entry point that Media Browser uses to load the plugin. Init loads the options first, because
 * MyPlugin reads Plugin.PluginOptions.Instance during Fetch. It then makes sure the DiscId and
 * DiscUtils assemblies can be loaded before registering the MyPlugin provider factory and the
 * string data. Any exception in Init is logged, and the steps after it are skipped.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using MediaBrowser;
using MediaBrowser.Library;
using MediaBrowser.Library.Entities;
using MediaBrowser.Library.Localization;
using MediaBrowser.Library.Logging;
using MediaBrowser.Library.Persistance;
using MediaBrowser.Library.Plugins;
using MediaBrowser.Library.Plugins.Configuration;
using MediaBrowser.Library.Providers;
using Microsoft.Win32;
using MediaBrowser.Library.Kernel;

namespace DVDProfiler_MediaBrowser_Plugin
{
	/// <summary>
  /// DVD Profiler Item Watcher for Media Browser 2
	/// </summary>
	class Plugin : BasePlugin
	{
    private static readonly Guid DVDProfiler_MediaBrowser_PluginGuid = new Guid("d415b124-4522-4019-8884-6ae37159e231");

    /// <summary>
    /// Gets a value indicating whether this <see cref="Plugin" /> is configurable.
    /// </summary>
    /// <value><c>true</c> if configurable; otherwise, <c>false</c>.</value>
    public override bool IsConfigurable
    {
      get
      {
        return true;
      }
    }

    public override IPluginConfiguration PluginConfiguration
    {
      get
      {
        return PluginOptions;
      }
    }

    /// <summary>
    /// Static so that provider instances can reach the configured image cache path without a
    /// reference to the plugin.
    /// </summary>
    public static PluginConfiguration<PluginOptions> PluginOptions
    {
      get; set;
    }

    public override void Init(Kernel kernel)
    {
      try
      {
        PluginOptions = new PluginConfiguration<PluginOptions>(kernel, this.GetType().Assembly);
        PluginOptions.Load();

				// Runs before the provider is registered, because MyPlugin calls into DiscId to
				// compute disc ids.
				InstallRequiredAssembly();
				kernel.MetadataProviderFactories.Add(MetadataProviderFactory.Get<MyPlugin>());
				kernel.StringData.AddStringData(MyStrings.FromFile(Path.Combine(MediaBrowser.Library.Configuration.ApplicationPaths.AppPluginPath, "DVDProfilerStrings.xml")));

				Logger.ReportInfo("DVDProfiler MediaBrowser Plugin (version " + Version + ") Plug-in Loaded.");
      }
      catch (Exception ex)
      {
        Logger.ReportException("Error initializing DVDProfiler MediaBrowser Plugin - probably incompatable MB version", ex);
      }
    }

		/// <summary>
		/// For each of the two assemblies, nothing is done when a loaded assembly already has that
		/// module name. Otherwise it tries to load the assembly by its full strong name. If that
		/// fails, it extracts the gzip resource embedded in this assembly to the temp folder,
		/// installs it into the GAC and deletes the temp copy. The result is always true.
		/// </summary>
		private bool InstallRequiredAssembly()
		{
			if (!IsFileModuleLoaded("DiscId.dll"))
			{
				try
				{
					Assembly.Load("DiscId, Version=1.1.0.0, Culture=neutral, PublicKeyToken=2d8379f1376daef4");
				}
				catch
				{
					string NewFile = Path.Combine(Path.GetTempPath(), "DiscId.dll");
				  LibraryLoader.Extract("DVDProfiler_MediaBrowser_Plugin.DiscId.dll.gz", NewFile);
					System.EnterpriseServices.Internal.Publish p = new System.EnterpriseServices.Internal.Publish();
					p.GacInstall(NewFile);
					File.Delete(NewFile);
				}
			}

			if (!IsFileModuleLoaded("DiscUtils.dll"))
			{
				try
				{
					Assembly.Load("DiscUtils, Version=0.9.0.0, Culture=neutral, PublicKeyToken=60a04f11f1df810d");
				}
				catch
				{
					string NewFile = Path.Combine(Path.GetTempPath(), "DiscUtils.dll");
					LibraryLoader.Extract("DVDProfiler_MediaBrowser_Plugin.DiscUtils.dll.gz", NewFile);
					System.EnterpriseServices.Internal.Publish p = new System.EnterpriseServices.Internal.Publish();
					p.GacInstall(NewFile);
					File.Delete(NewFile);
				}
			}

			return true;
		}
		/// <summary>
		/// Compares the manifest module file name exactly, including case, against every assembly
		/// loaded in the current AppDomain.
		/// </summary>
		bool IsFileModuleLoaded(String file)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.ManifestModule.Name == file)
					return true;
			}
			return false;
		}

    public override string Name
    {
      get { return "DVDProfiler MediaBrowser Plugin"; }
    }

    public override string Description
    {
		  get { return "DVDProfiler MediaBrowser Plugin"; }
    }

    public override bool InstallGlobally
    {
      get
      {
        return true;
      }
    }
		public override Version RequiredMBVersion
		{
			// The plugin declares Media Browser 2.0 as the minimum host version.
			get { return new Version(2, 0, 0, 0); }
		}

		/// <summary>
		/// Last version of MB tested against
		/// </summary>
		public override Version TestedMBVersion
		{
			get { return new Version(2, 6, 1, 0); }
		}

		/// <summary>
		/// The setter ignores assignments, so LatestVersion and Version always report 1.0.0.3.
		/// </summary>
		public override Version LatestVersion { get { return new Version(1, 0, 0, 3); } set { } }
		public override Version Version
		{
			get{	return LatestVersion; }
		}
	}
}
