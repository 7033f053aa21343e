using System;
using System.IO;

namespace Alternet.Common.License {
	/// <summary>
	/// Tells where the component licenses are installed.
	/// </summary>
	public static class ComponentLicenseProvider {
		/// <summary>
		/// Gets the folder that holds the licenses installed on this computer.
		/// </summary>
		/// <returns>The license folder.</returns>
		public static string GetDefaultDesignTimeLicenseFolder() {
			// CommonApplicationData is shared by all users of the computer, so a license installed
			// by one user is seen by every user.
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				"Northwind Components", "Licenses");
		}
	}
}
