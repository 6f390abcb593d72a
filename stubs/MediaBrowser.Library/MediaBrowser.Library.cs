// Stand-in for Media Browser's library (the host program, which is not rebuilt): only the
// namespaces and members that the plug-in and its example call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MediaBrowser.Library.Entities;
using MediaBrowser.Library.Localization;
using MediaBrowser.Library.Persistance;
using MediaBrowser.Library.Providers;
using MediaBrowser.Library.Providers.Attributes;

namespace MediaBrowser.Library.Kernel
{
	public class Kernel
	{
		public List<MetadataProviderFactory> MetadataProviderFactories = new List<MetadataProviderFactory>();
		public LocalizedStrings StringData = new LocalizedStrings();
	}
}

namespace MediaBrowser.Library.Configuration
{
	public static class ApplicationPaths
	{
		/// <summary>
		/// Settable so that a test can point the plug-in at its own folder before using it.
		/// </summary>
		public static string AppPluginPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MediaBrowser", "Plugins");
	}
}

namespace MediaBrowser.Library.Logging
{
	public static class Logger
	{
		public static void ReportInfo(string message)
		{
			Console.WriteLine("Info: " + message);
		}

		public static void ReportError(string message)
		{
			Console.WriteLine("Error: " + message);
		}

		public static void ReportException(string message, Exception ex)
		{
			Console.WriteLine("Exception: " + message + ": " + ex);
		}
	}
}

namespace MediaBrowser.Library.Localization
{
	public class LocalizedStringData
	{
		public string Version = "";
	}

	public class LocalizedStrings
	{
		public List<LocalizedStringData> Data = new List<LocalizedStringData>();

		public void AddStringData(LocalizedStringData data)
		{
			Data.Add(data);
		}
	}
}

namespace MediaBrowser.Library.Persistance
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class PersistAttribute : Attribute
	{
	}

	public static class XmlSettings<T>
	{
		/// <summary>
		/// Reads the object's public fields from the file where it exists; else writes them to it.
		/// </summary>
		public static void Bind(T obj, string file)
		{
			FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance);
			if (File.Exists(file))
			{
				XElement root = XElement.Load(file);
				foreach (FieldInfo field in fields.Where(f => root.Element(f.Name) != null))
				{
					field.SetValue(obj, Convert.ChangeType(root.Element(field.Name).Value, field.FieldType, CultureInfo.InvariantCulture));
				}
			}
			else
			{
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				new XElement(typeof(T).Name, fields.Select(f => new XElement(f.Name, f.GetValue(obj)))).Save(file);
			}
		}
	}
}

namespace MediaBrowser.Library.Plugins
{
	public interface IPluginConfiguration
	{
		void Load();
	}

	public abstract class BasePlugin
	{
		public abstract void Init(MediaBrowser.Library.Kernel.Kernel kernel);
		public abstract string Name { get; }
		public abstract string Description { get; }
		public virtual bool IsConfigurable { get { return false; } }
		public virtual IPluginConfiguration PluginConfiguration { get { return null; } }
		public virtual bool InstallGlobally { get { return false; } }
		public virtual Version RequiredMBVersion { get { return new Version(2, 0, 0, 0); } }
		public virtual Version TestedMBVersion { get { return new Version(2, 0, 0, 0); } }
		public virtual Version LatestVersion { get; set; }
		public virtual Version Version { get { return LatestVersion; } }
	}
}

namespace MediaBrowser.Library.Plugins.Configuration
{
	public class PluginConfigurationOptions
	{
	}

	public class LabelAttribute : Attribute
	{
		public string Label;

		public LabelAttribute(string label)
		{
			Label = label;
		}
	}

	public class PluginConfiguration<T> : MediaBrowser.Library.Plugins.IPluginConfiguration where T : PluginConfigurationOptions, new()
	{
		private string file;

		public T Instance { get; private set; }

		public PluginConfiguration(MediaBrowser.Library.Kernel.Kernel kernel, Assembly assembly)
		{
			file = Path.Combine(MediaBrowser.Library.Configuration.ApplicationPaths.AppPluginPath, assembly.GetName().Name + ".xml");
		}

		/// <summary>
		/// Binds Instance to the plug-in's configuration file in the plug-in folder.
		/// </summary>
		public void Load()
		{
			Instance = new T();
			XmlSettings<T>.Bind(Instance, file);
		}
	}
}

namespace MediaBrowser.Library.Entities
{
	public class BaseItem
	{
		public Guid Id;
		public string Name;
		public string Overview;
		public string PrimaryImagePath;
		public string SecondaryImagePath;
	}

	public class Video : BaseItem
	{
		public List<string> VideoFiles = new List<string>();
	}

	public class Movie : Video
	{
		public List<Actor> Actors;
		public List<string> Directors;
		public List<string> Writers;
		public int? RunningTime;
		public int? ProductionYear;
		public string MpaaRating;
	}

	public class Actor
	{
		public string Name;
		public string Role;
	}
}

namespace MediaBrowser.Library.Providers.Attributes
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class SupportedTypeAttribute : Attribute
	{
		public Type Type;

		public SupportedTypeAttribute(Type type)
		{
			Type = type;
		}
	}
}

namespace MediaBrowser.Library.Providers
{
	public abstract class BaseMetadataProvider
	{
		public BaseItem Item { get; set; }
		public abstract void Fetch();
		public virtual bool NeedsRefresh() { return false; }
		public virtual bool IsSlow { get { return false; } }
		public virtual bool RequiresInternet { get { return false; } }
	}

	/// <summary>
	/// What the host calls to make a provider, and to ask whether it supports an item.
	/// </summary>
	public class MetadataProviderFactory
	{
		private Type type;

		public static MetadataProviderFactory Get<T>() where T : BaseMetadataProvider, new()
		{
			return new MetadataProviderFactory { type = typeof(T) };
		}

		public BaseMetadataProvider Construct()
		{
			return (BaseMetadataProvider)Activator.CreateInstance(type);
		}

		public bool Supports(BaseItem item)
		{
			return type.GetCustomAttributes(typeof(SupportedTypeAttribute), true).Cast<SupportedTypeAttribute>().Any(a => a.Type.IsInstanceOfType(item));
		}
	}
}
