/*
 * Turns command-line arguments into a single license action and returns an integer status: show
 * help, list licenses, show the hardware ID, or activate or deactivate a license by key or by file
 * through Utility. The switches are checked in a fixed priority order, so which action runs
 * depends on that order and not on where an argument appears. All console output goes through the
 * ConsoleWriteLine overloads, which obey the shared silent flag that ParseArgs sets. The three
 * Override delegates, when assigned, replace the built-in help, list and hardware ID output.
 */
using System;
using System.Linq;

using Alternet.Common.License;

namespace LicenseActivation {
	/// <summary>
	/// Parses command-line arguments and activates or deactivates licenses.
	/// </summary>
	public static class ActivationCmdLineParser {
		/// <summary>
		/// ParseArgs overwrites this on every call, so a value set through Silent beforehand is
		/// replaced.
		/// </summary>
		static bool silent;

		/// <summary>
		/// Gets or sets whether console output is suppressed.
		/// </summary>
		public static bool Silent {
			get {
				return silent;
			}
			set {
				silent = value;
			}
		}

		/// <summary>
		/// Shows the hardware ID of the current computer.
		/// </summary>
		static void ShowHardwareID() {
			if(ShowHardwareIDOverride != null) {
				ShowHardwareIDOverride();
				return;
			}
			ConsoleWriteLine("This computer's hardware ID:");
			ConsoleWriteLine();
			ConsoleWriteLine(HardwareProfile.GetHardwareId());
		}

		static void ShowList() {
			if(ShowListOverride != null) {
				ShowListOverride();
				return;
			}
			string message = Utility.GetLicensesInfo(true);
			ConsoleWriteLine("Licences:");
			ConsoleWriteLine();
			ConsoleWriteLine(message);
		}

		public static void ConsoleWriteLine() {
			if(silent)
				return;
			Console.WriteLine();
		}

		public static void ConsoleWriteLine(string message) {
			if(silent)
				return;
			Console.WriteLine(message);
		}

		public static Action ShowHardwareIDOverride;

		public static Action ShowListOverride;

		public static Action ShowHelpOverride;

		static void ShowHelp() {
			if(ShowHelpOverride != null) {
				ShowHelpOverride();
				return;
			}
			ConsoleWriteLine("Usage:");
			ConsoleWriteLine("LicenseActivation [-help] [-list] [-hardwareid] [-deactivate] [-key<licensekey>] [-file<licensefile>]");
			ConsoleWriteLine();
			ConsoleWriteLine("Commands:");
			ConsoleWriteLine();
			ShowCommand("-help", "Show help information");
			ShowCommand("-list", "Show list of licenses");
			ShowCommand("-silent", "Run in silent mode");
			ShowCommand("-hardwareid", "Show hardware ID of this computer");
			ShowCommand("-deactivate", "Deactivate license");
			ShowCommand("-key <licenseKey>", "License Key to activate or deactivate");
			ShowCommand("-file <fileName>", "License file to activate or deactivate");
			ConsoleWriteLine();
		}

		internal static void ShowCommand(string name, string description) {
			// The {0,-25} format pads the name to 25 characters so that the descriptions line up
			// in one column.
			ConsoleWriteLine(string.Format("{0,-25}  {1}", name, description));
		}

		/// <summary>
		/// Returns license activation state.
		/// </summary>
		/// <param name="args">Specifies the command-line arguments.</param>
		/// <remarks>
		/// <para>
		/// The <see cref="ParseArgs"/> parses the specified command-line and returns 
		/// license activation state.
		/// </para>
		/// </remarks>
		/// <returns>License activation state.</returns>
		public static int ParseArgs(string[] args) {
			string message;
			int status;
			bool deactivate = false;
			string about = "License Activation Utility";

			// This is set before the banner is printed, so -silent suppresses the banner as well;
			// it must match exactly.
			silent = args.Contains("-silent");

			ConsoleWriteLine(string.Format("{0} (c) 2016-{1} Northwind Components", about,
				DateTime.Now.Year));
			ConsoleWriteLine();

			// With no arguments, the status is -7, help is shown, and control falls through to the
			// error report below.
			if(args.Length == 0) {
				status = -7;
				message = "No command-line arguments specified";
				ShowHelp();
			}
			else {
				// Priority is -help, then -list, then -hardwareid, and each returns 0 at once; for
				// example, "-list -help" only shows help.
				if(args.Contains("-help")) {
					ShowHelp();
					return 0;
				}

				if(args.Contains("-list")) {
					ShowList();
					return 0;
				}

				foreach(var arg in args) {
					if(arg == "-hardwareid") {
						ShowHardwareID();
						return 0;
					}
				}

				// -deactivate is found before the key and file scans, so its position does not
				// matter: "-keyABC -deactivate" deactivates ABC.
				foreach(var arg in args) {
					if(arg == "-deactivate") {
						deactivate = true;
						break;
					}
				}

				foreach(var arg in args) {
					// The key is attached to the switch, so "-keyABC" yields "ABC", and a bare
					// "-key" yields an empty key. Only the first -key is used, and any -key
					// argument takes precedence over -file.
					if(arg.StartsWith("-key")) {
						string key = arg.Substring(4);
						if(deactivate)
							Utility.DeactivateLicense(key, silent, out message, out status);
						else
							Utility.ActivateLicense(key, silent, out message, out status);
						return status;
					}
				}

				foreach(var arg in args) {
					if(arg.StartsWith("-file")) {
						// The same attached form is used here, with five characters stripped, so
						// "-filea.lic" yields "a.lic".
						string fileName = arg.Substring(5);
						if(deactivate)
							Utility.DeleteLicenseFile(fileName, silent, out message, out status);
						else
							Utility.CopyLicenseFile(fileName, silent, out message, out status);
						return status;
					}
				}

				// This is reached when no switch is recognised, for example when the only argument
				// is "-silent".
				status = -2;
				message = "No valid command-line argument found";

				if(silent)
					return status;
			}
			// Only the -7 and -2 cases reach this point; key and file results return without
			// printing here.
			if(status != 0 && !silent) {
				ConsoleWriteLine();
				ConsoleWriteLine(string.Format("{0} (code {1})", message, status));
				ConsoleWriteLine();
			}
			return status;
		}
	}
}
