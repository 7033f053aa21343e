using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Alternet.Common.License {
	/// <summary>
	/// Identifies this computer.
	/// </summary>
	public static class HardwareProfile {
		/// <summary>
		/// Gets the hardware ID of this computer, computed from the physical addresses
		/// of its network adapters and its machine name.
		/// </summary>
		/// <returns>The hardware ID as upper-case hex in dash-separated groups.</returns>
		public static string GetHardwareId() {
			List<string> facts = new List<string>();
			foreach(NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces()) {
				string address = adapter.GetPhysicalAddress().ToString();
				// Adapters with no physical address give an empty string and are skipped.
				if(address.Length > 0)
					facts.Add(address);
			}
			// Sorted so adapter order does not change the ID; the machine name always goes last.
			facts.Sort(StringComparer.Ordinal);
			facts.Add(Environment.MachineName);

			byte[] hash;
			using(SHA256 sha = SHA256.Create()) {
				hash = sha.ComputeHash(Encoding.UTF8.GetBytes(string.Join("|", facts)));
			}
			StringBuilder id = new StringBuilder();
			// Only 16 of the 32 hash bytes are used: 32 hex digits in four groups of eight, 35
			// characters in all.
			for(int i = 0; i < 16; i++) {
				if(i > 0 && i % 4 == 0)
					id.Append('-');
				id.Append(hash[i].ToString("X2"));
			}
			return id.ToString();
		}
	}
}
