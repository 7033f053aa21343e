using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Alternet.Common.License;

namespace LicenseActivation {
	internal class LicenseActivator {

		/// <summary>
		/// Gets the license folder.
		/// </summary>
		/// <returns>The license folder.</returns>
		public static string GetLicenseFolder() {
			// Every search below reads *.lic files from this folder. If the folder is missing, the
			// searches return an empty result or null.
			return ComponentLicenseProvider.GetDefaultDesignTimeLicenseFolder();
		}

		/// <summary>
		/// Searches the licenses.
		/// </summary>
		/// <param name="serialNumber">The serial number.</param>
		/// <returns></returns>
		private static IList<ExtendedLicense> SearchLicenses(string serialNumber) {
			// Exact, case-sensitive serial match. SearchLicense uses a case-insensitive match
			// instead.
			string folder = GetLicenseFolder();
			IList<ExtendedLicense> result = new List<ExtendedLicense>();
			if(Directory.Exists(folder)) {
				DirectoryInfo di = new DirectoryInfo(folder);
				FileInfo[] fis = di.GetFiles("*.lic");
				foreach(FileInfo fi in fis) {
					ExtendedLicense license = new ExtendedLicense();
					// LicenseFile throws on a malformed file, so one bad .lic file aborts the
					// whole search.
					license.FromLicenseFile(new LicenseFile(fi.FullName));
                    if(license.SerialNumber == serialNumber) {
						result.Add(license);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Searches the licenses for product.
		/// </summary>
		/// <param name="product">The product.</param>
		/// <returns></returns>
		private static IList<ExtendedLicense> SearchLicensesForProduct(string product) {
			string folder = GetLicenseFolder();
			IList<ExtendedLicense> result = new List<ExtendedLicense>();
			if(Directory.Exists(folder)) {
				DirectoryInfo di = new DirectoryInfo(folder);
				FileInfo[] fis = di.GetFiles("*.lic");
				foreach(FileInfo fi in fis) {
					ExtendedLicense license = new ExtendedLicense();
					license.FromLicenseFile(new LicenseFile(fi.FullName));
					// Matches on the "Product" property, not the serial number. All matching files
					// are returned.
					if(license.GetProperty("Product") == product) {
						result.Add(license);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Gets all installed licenses. 
		/// </summary>
		public static IEnumerable<ExtendedLicense> GetAllInstalledLicenses() {
			// This is a lazy iterator. The folder is checked and the files are read only when
			// enumeration starts, and again on each new enumeration.
			string folder = GetLicenseFolder();
			if(Directory.Exists(folder)) {
				DirectoryInfo di = new DirectoryInfo(folder);
				FileInfo[] fis = di.GetFiles("*.lic");
				foreach(FileInfo fi in fis) {
					ExtendedLicense license = new ExtendedLicense();
					license.FromLicenseFile(new LicenseFile(fi.FullName));
					yield return license;
				}
			}
		}

		/// <summary>
		/// Searches the license.
		/// </summary>
		/// <param name="serialNumber">The serial number.</param>
		public static ExtendedLicense SearchLicense(string serialNumber) {
			// Returns the first match in directory listing order, or null if none matches.
			string folder = GetLicenseFolder();
			if(Directory.Exists(folder)) {
				DirectoryInfo di = new DirectoryInfo(folder);
				FileInfo[] fis = di.GetFiles("*.lic");
				foreach(FileInfo fi in fis) {
					ExtendedLicense license = new ExtendedLicense();
					license.FromLicenseFile(new LicenseFile(fi.FullName));

					if(string.Compare(license.SerialNumber, serialNumber, true) == 0) {
						return license;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Searches all available licenses.
		/// </summary>
		/// <returns></returns>
		public static IList<ExtendedLicense> SearchLicenses() {
			string folder = GetLicenseFolder();
			IList<ExtendedLicense> result = new List<ExtendedLicense>();
			if(Directory.Exists(folder)) {
				DirectoryInfo di = new DirectoryInfo(folder);
				FileInfo[] fis = di.GetFiles("*.lic");
				foreach(FileInfo fi in fis) {
					ExtendedLicense license = new ExtendedLicense();
					license.FromLicenseFile(new LicenseFile(fi.FullName));
					result.Add(license);
				}
			}
			return result;
		}



		/// <summary>
		/// Activates license with specified serial number.
		/// </summary>
		/// <param name="serialNumber">The license serial number.</param>
		/// <returns>ExtendedLicense instance</returns>
		/// <remarks>
		/// <para>
		/// The <see cref="ActivateLicense"/> method obtains details information
		/// of the license by the specified serial number from the the LicenseSpot
		/// server, activates the license, and generates license files in the
		/// license repository.
		/// </para>
		/// </remarks>
		public static ExtendedLicense ActivateLicense(string serialNumber) {
			ExtendedLicense license = new ExtendedLicense();
			// Assigned before Activate is called.
			license.PublicKey = LicenseConsts.PublicKey;
			// The third argument is derived from the serial. For example, "ABC" gives "lic-ABC".
			license.Activate(serialNumber, true, "lic-" + serialNumber);
			return license;
		}

		/// <summary>
		/// Deactivates the license with specified serial number.
		/// </summary>
		/// <param name="serialNumber">The license serial number.</param>
		/// <returns></returns>
		public static bool DeactivateLicense(string serialNumber) {
			// An empty result returns false without contacting anything. Otherwise, returns true
			// if at least one license deactivated.
			IList<ExtendedLicense> licenses = SearchLicenses(serialNumber);
			if(licenses.Count == 0) {
				return false;
			}

			bool deactivated = false;
			foreach(ExtendedLicense license in licenses) {
				// Location and trial state are captured before Deactivate, so the deletions below
				// use the values loaded from the file.
				string location = license.LicenseFile.Location;
				bool isTrial = license.IsTrial;
				// The .lic file is deleted only when Deactivate returns true. A failed license
				// keeps its file.
				if(license.Deactivate()) {
					if(File.Exists(location)) {
						File.Delete(location);
					}
					deactivated = true;
				}

				// remove ".config" file if it exists
				if(!isTrial) {
					// Runs for non-trial licenses even when Deactivate failed. For example,
					// "a.lic" maps to "a.config".
					location = Path.ChangeExtension(location, ".config");
					if(File.Exists(location)) {
						File.Delete(location);
					}
				}
			}
			return deactivated;
		}

		/// <summary>
		/// Deactivates license for the specified product.
		/// </summary>
		/// <param name="product"></param>
		/// <returns></returns>
		public static bool DeactivateLicenseForProduct(string product) {
			// Same rules as DeactivateLicense, but for every license whose "Product" property
			// matches.
			IList<ExtendedLicense> licenses = SearchLicensesForProduct(product);
			if(licenses.Count == 0) {
				return false;
			}

			bool deactivated = false;
			foreach(ExtendedLicense license in licenses) {
				string location = license.LicenseFile.Location;
				bool isTrial = license.IsTrial;
				if(license.Deactivate()) {
					if(File.Exists(location)) {
						File.Delete(location);
					}
					deactivated = true;
				}

				// remove ".config" file if it exists
				if(!isTrial) {
					location = Path.ChangeExtension(location, ".config");
					if(File.Exists(location)) {
						File.Delete(location);
					}
				}
			}
			return deactivated;
		}
	}
}
