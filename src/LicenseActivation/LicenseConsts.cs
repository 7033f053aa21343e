/*
 * Holds constant strings for the activation tool: the key that activation assigns to each new
 * license, prompt captions, an empty-list message, and a usage summary.
 */
using System.Windows.Forms;
using Alternet.Common.License;
using Alternet.Common;

namespace LicenseActivation {
	class LicenseConsts {
		/// <summary>
		/// ActivateLicense assigns this key to the new ExtendedLicense's PublicKey before calling
		/// Activate.
		/// </summary>
		public const string PublicKey = "<RSAKeyValue><Modulus>8r/AW2qUM9OasNXax6+mN5xv7U6UZybE1v+Z1oKZYn5ZjzMLL9UJ+2V5MVG6h6Z/fnyKZonmNeCra9zWX8C5skGWTZn+1olVA6fNOGyi++yU4T0U3yNnXH5TNeDQVx6T6smkbN9F2xFyBRBWuUjgeR5VNJbIR+IChspoay4NDM/r+QCHVO9BJ3g9+XGKvi7fh0fAZFQCCytYcAFEEbnW3bSfQJu7WMKuMeUxihI3qCQI+nM1Dz807Zw/Gyt2lu7Da6fMCxfXni43882d/qvcOlxlytqoOhokwJ4Gmvh+SD+69BiZudAOZxzYuE1hCXzolPLQYUgHBmjwADl4wuXt1Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
		public const string DeactivateLicenseCaption = "Enter License Key to deactivate your AlterNET Studio on this computer";
		public const string ActivateLicenseCaption = "Enter License Key to activate your AlterNET Studio.";
		public const string NoLicensesFound = "No licenses found";
		/// <summary>
		/// Lines are separated with CRLF. The text lists the same switches as
		/// ActivationCmdLineParser.ShowHelp, but in an unaligned layout.
		/// </summary>
		public const string LicenseToolUsage =
			"LicenseActivation [-help] [-list] [-hardwareid] [-deactivate] [-key<licensekey>] [-file<licensefile>]\r\n" +
			"-help    Shows this help\r\n" +
			"-list    Shows list of licenses\r\n" +
			"-hardwareid    Displays hardware ID of this computer \r\n" +
			"-deactivate    Deactivates license\r\n" +
			"-key   License Key to activate or deactivate\r\n" +
			"-file   License file to activate or deactivate\r\n" +
			"-silent    Silent mode";
	}
}
