using System;
using System.IO;
using System.Text;
using LicenseActivation;

namespace Alternet.Common.License {
	/// <summary>
	/// Carries out the license commands of the License Activation Utility.
	/// </summary>
	public static class Utility {
		/// <summary>
		/// Activates the license with the specified key on the license server.
		/// </summary>
		/// <param name="key">The license key.</param>
		/// <param name="silent">Whether to write nothing to the console.</param>
		/// <param name="message">The result message.</param>
		/// <param name="status">0 on success; otherwise, a negative code.</param>
		public static void ActivateLicense(string key, bool silent, out string message, out int status) {
			Run(silent, -3, out message, out status, delegate {
				LicenseActivator.ActivateLicense(key);
				return string.Format("License {0} activated", key);
			});
		}

		/// <summary>
		/// Deactivates the installed license with the specified key on the license server.
		/// </summary>
		/// <param name="key">The license key.</param>
		/// <param name="silent">Whether to write nothing to the console.</param>
		/// <param name="message">The result message.</param>
		/// <param name="status">0 on success; otherwise, a negative code.</param>
		public static void DeactivateLicense(string key, bool silent, out string message, out int status) {
			Run(silent, -4, out message, out status, delegate {
				// A false result is turned into an exception so that it takes the failure path in
				// Run with status -4.
				if(!LicenseActivator.DeactivateLicense(key))
					throw new ExtendedLicenseException(string.Format("License {0} is not installed or was not deactivated", key));
				return string.Format("License {0} deactivated", key);
			});
		}

		/// <summary>
		/// Installs the specified license file into the license folder.
		/// </summary>
		/// <param name="fileName">The license file name.</param>
		/// <param name="silent">Whether to write nothing to the console.</param>
		/// <param name="message">The result message.</param>
		/// <param name="status">0 on success; otherwise, a negative code.</param>
		public static void CopyLicenseFile(string fileName, bool silent, out string message, out int status) {
			Run(silent, -5, out message, out status, delegate {
				// The file is read first, so a missing or malformed file fails before anything is
				// written to the license folder.
				LicenseFile licenseFile = new LicenseFile(fileName);
				Directory.CreateDirectory(LicenseActivator.GetLicenseFolder());
				licenseFile.Save(GetInstalledLocation(fileName));
				return "License file installed: " + licenseFile.Location;
			});
		}

		/// <summary>
		/// Removes the installed copy of the specified license file from the license folder.
		/// </summary>
		/// <param name="fileName">The license file name.</param>
		/// <param name="silent">Whether to write nothing to the console.</param>
		/// <param name="message">The result message.</param>
		/// <param name="status">0 on success; otherwise, a negative code.</param>
		public static void DeleteLicenseFile(string fileName, bool silent, out string message, out int status) {
			Run(silent, -6, out message, out status, delegate {
				string location = GetInstalledLocation(fileName);
				// Checked explicitly because File.Delete does not throw for a missing file.
				if(!File.Exists(location))
					throw new ExtendedLicenseException("The license file is not installed: " + location);
				File.Delete(location);
				return "License file removed: " + location;
			});
		}

		/// <summary>
		/// Describes the installed licenses, one line each.
		/// </summary>
		/// <param name="showLocation">Whether each line names the license file.</param>
		/// <returns>The description of the installed licenses.</returns>
		public static string GetLicensesInfo(bool showLocation) {
			StringBuilder info = new StringBuilder();
			foreach(ExtendedLicense license in LicenseActivator.GetAllInstalledLicenses()) {
				// Each line reads like "NW-9101  Test Product", with " (trial)" appended for trial
				// licenses.
				info.AppendFormat("{0}  {1}{2}", license.SerialNumber, license.GetProperty("Product"),
					license.IsTrial ? " (trial)" : string.Empty);
				if(showLocation)
					info.Append("  " + license.LicenseFile.Location);
				info.AppendLine();
			}
			// No installed licenses gives NoLicensesFound, not an empty string.
			return info.Length == 0 ? LicenseConsts.NoLicensesFound : info.ToString();
		}

		static string GetInstalledLocation(string fileName) {
			// The source folder is dropped and the extension forced to .lic, so "tmp/a.xml"
			// becomes "a.lic" in the license folder. Install and removal share this mapping, and
			// same-named files from different folders land on one path.
			return Path.Combine(LicenseActivator.GetLicenseFolder(), Path.ChangeExtension(Path.GetFileName(fileName), ".lic"));
		}

		/// <summary>
		/// Any exception becomes the message and the command's own failure status (-3 to -6). The
		/// message is printed on success and on failure unless silent.
		/// </summary>
		static void Run(bool silent, int failureStatus, out string message, out int status, Func<string> command) {
			try {
				message = command();
				status = 0;
			}
			catch(Exception ex) {
				message = ex.Message;
				status = failureStatus;
			}
			if(!silent)
				Console.WriteLine(message);
		}
	}
}
