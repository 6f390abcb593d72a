// Stand-in for DVD Profiler (a Windows program that is not rebuilt): records its folder in the
// registry as an install would, and runs the command file that the plug-in hands it.
using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;

namespace DVDProfiler
{
	class Program
	{
		/// <summary>
		/// Its collection is Collection.xml in its database folder, with the covers in Images beside it.
		/// </summary>
		static string DatabasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DVD Profiler", "Databases", "Default");

		static void Main(string[] args)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Invelos Software\\DVD Profiler"))
			{
				key.SetValue("AppPath", AppDomain.CurrentDomain.BaseDirectory);
			}

			// Other arguments, such as /CloseExisting, are taken and ignored.
			foreach (string arg in args)
			{
				if (!arg.StartsWith("/CommandFile="))
					continue;
				foreach (string line in File.ReadAllLines(arg.Substring("/CommandFile=".Length).Trim('"')))
				{
					if (line.StartsWith("ExportXMLAll "))
					{
						string collection = Path.Combine(DatabasePath, "Collection.xml");
						XDocument export = File.Exists(collection) ? XDocument.Load(collection) : new XDocument(new XElement("Collection"));
						export.Save(line.Substring("ExportXMLAll ".Length).Trim().Trim('"'));
					}
					else if (line.Trim() == "close")
					{
						return;
					}
				}
			}
		}
	}
}
