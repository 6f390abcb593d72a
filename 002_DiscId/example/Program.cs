using System;

namespace DiscIdExample {
	/// <summary>
	/// Prints the disc id of each DVD folder or ISO image given, as 16 upper-case hex digits.
	/// </summary>
	class Program {
		static void Main(string[] args) {
			foreach (string path in args) {
				try {
					Console.WriteLine(Convert.ToString(DiscId.DiscId.GetDiscId(path), 16).PadLeft(16, '0').ToUpper() + "\t" + path);
				} catch (Exception ex) {
					Console.WriteLine("error\t" + path + ": " + ex.Message);
				}
			}
		}
	}
}
