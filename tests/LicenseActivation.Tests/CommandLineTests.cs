/*
 * Runs the command-line parser end to end through ParseArgs and checks three things: the exit
 * code, what it writes to the console, and which files are left in the licence folder. Licences
 * are written to the temp folder, installed with -file, and removed from the licence folder in
 * finally blocks, so a failed assertion leaves nothing behind. Tests that need a server either
 * start LicenseServer.exe under mono, which answers every request with an Error element, or listen
 * on the configured URL themselves.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Alternet.Common.License;
using Xunit;

namespace LicenseActivation.Tests {
	// One class, so one xunit collection: the tests share the console and the licence folder.
	public class CommandLineTests {
		/// <summary>
		/// Tests look for installed .lic files here and delete them here.
		/// </summary>
		static readonly string Folder = ComponentLicenseProvider.GetDefaultDesignTimeLicenseFolder();
		/// <summary>
		/// ExtendedLicense.SendRequest reads the same app setting, so the servers started here
		/// listen where requests are sent.
		/// </summary>
		static readonly string ServerUrl = ConfigurationManager.AppSettings["LicenseServerUrl"];

		/// <summary>
		/// The finally restores the real console and captures the output even when ParseArgs
		/// throws, so one failure can't leave the console redirected for later tests.
		/// </summary>
		static int Run(out string output, params string[] args) {
			TextWriter console = Console.Out;
			StringWriter writer = new StringWriter();
			Console.SetOut(writer);
			try {
				return ActivationCmdLineParser.ParseArgs(args);
			}
			finally {
				Console.SetOut(console);
				output = writer.ToString();
			}
		}

		static string WriteFile(string name, string content) {
			string path = Path.Combine(Path.GetTempPath(), name);
			File.WriteAllText(path, content);
			return path;
		}

		/// <summary>
		/// Writes the SerialNumber, Product and IsTrial elements that GetLicensesInfo prints, so
		/// -list shows "NW-9101  Test Product".
		/// </summary>
		static string WriteLicense(string name, string serialNumber) {
			return WriteFile(name, "<License><SerialNumber>" + serialNumber +
				"</SerialNumber><Product>Test Product</Product><IsTrial>false</IsTrial></License>");
		}

		static Process StartStandInServer() {
			ProcessStartInfo start = new ProcessStartInfo("mono",
				"\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenseServer.exe") + "\" " + ServerUrl);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			Process server = Process.Start(start);
			// Once this line has been read, the listener has started, so the test's request can't
			// arrive before the server is listening.
			server.StandardOutput.ReadLine(); // it says it listens
			return server;
		}

		[Fact]
		public void HelpPrintsUsage() {
			string output;
			Assert.Equal(0, Run(out output, "-help"));
			Assert.Contains("Usage:", output);
			Assert.Contains("-hardwareid", output);
		}

		[Fact]
		public void NoArgumentsPrintsUsageAndFails() {
			string output;
			Assert.Equal(-7, Run(out output));
			Assert.Contains("Usage:", output);
			Assert.Contains("No command-line arguments specified (code -7)", output);
		}

		[Fact]
		public void UnknownArgumentFails() {
			string output;
			Assert.Equal(-2, Run(out output, "-bogus"));
			Assert.Contains("No valid command-line argument found (code -2)", output);
		}

		[Fact]
		public void SilentPrintsNothing() {
			string output;
			// With -silent set, neither the usage nor the error text is printed, yet the exit code
			// still reports the failure.
			Assert.Equal(-2, Run(out output, "-silent", "-bogus"));
			Assert.Equal(string.Empty, output);
		}

		[Fact]
		public void HostHelpOverridesBuiltInHelp() {
			bool called = false;
			// ShowHelpOverride is static, so it is reset in the finally; otherwise later -help
			// tests would call this lambda instead of printing usage.
			ActivationCmdLineParser.ShowHelpOverride = () => called = true;
			try {
				string output;
				Assert.Equal(0, Run(out output, "-help"));
				Assert.True(called);
				Assert.DoesNotContain("Usage:", output);
			}
			finally {
				ActivationCmdLineParser.ShowHelpOverride = null;
			}
		}

		[Fact]
		public void HardwareIdIsPrintedAndStable() {
			string first, second;
			Assert.Equal(0, Run(out first, "-hardwareid"));
			Assert.Equal(0, Run(out second, "-hardwareid"));
			Assert.Contains(HardwareProfile.GetHardwareId(), first);
			// The ID is a hash of adapter addresses and the machine name, so two runs on one
			// machine must print the same text.
			Assert.Equal(first, second);
		}

		[Fact]
		public void LicenseFileIsInstalledListedAndRemoved() {
			string file = WriteLicense("test-nw-9101.xml", "NW-9101");
			string output;
			try {
				// The flag and its value form one argument: "-file" + path.
				Assert.Equal(0, Run(out output, "-file" + file));
				Assert.Equal(0, Run(out output, "-list"));
				Assert.Contains("NW-9101  Test Product", output);
				Assert.Equal(0, Run(out output, "-deactivate", "-file" + file));
				Assert.Equal(0, Run(out output, "-list"));
				Assert.DoesNotContain("NW-9101", output);
				// The installed copy is already gone, so repeating the deactivation must fail.
				Assert.NotEqual(0, Run(out output, "-deactivate", "-file" + file));
			}
			finally {
				// The installed name is the source file name with its extension changed to .lic,
				// as GetInstalledLocation builds it.
				File.Delete(Path.Combine(Folder, "test-nw-9101.lic"));
			}
		}

		[Theory]
		[InlineData(null, "doesn't exist")]
		[InlineData("not a licence", "not valid XML")]
		public void BadLicenseFileIsNotInstalled(string content, string why) {
			// Deleting first makes sure the null case really has no file.
			string file = Path.Combine(Path.GetTempPath(), "test-bad-licence.txt");
			File.Delete(file);
			if(content != null)
				File.WriteAllText(file, content);
			string output;
			Assert.True(Run(out output, "-file" + file) < 0);
			Assert.Contains(why, output);
			Assert.False(File.Exists(Path.Combine(Folder, "test-bad-licence.lic")));
		}

		[Fact]
		public void ActivationRefusedByServerWritesNoFile() {
			using(Process server = StartStandInServer()) {
				try {
					string output;
					// The server answers with an Error element, which makes Activate throw before
					// anything is saved.
					Assert.True(Run(out output, "-keyNW-2222") < 0);
					Assert.Contains("refuses to activate license NW-2222", output);
					Assert.False(File.Exists(Path.Combine(Folder, "lic-NW-2222.lic")));
				}
				finally {
					// The server loops forever, so it is killed in the finally.
					server.Kill();
				}
			}
		}

		[Fact]
		public void ActivationFailsWhenServerCannotBeReached() {
			string output;
			// No server is started here, so nothing listens at ServerUrl.
			Assert.True(Run(out output, "-keyNW-2222") < 0);
			Assert.Contains("cannot be reached", output);
		}

		[Fact]
		public void DeactivationRefusedByServerLeavesFile() {
			string installed = Path.Combine(Folder, "test-nw-2222.lic");
			string output;
			// The licence is installed first; the server's refusal must leave that file in place.
			Assert.Equal(0, Run(out output, "-file" + WriteLicense("test-nw-2222.xml", "NW-2222")));
			using(Process server = StartStandInServer()) {
				try {
					Assert.True(Run(out output, "-deactivate", "-keyNW-2222") < 0);
					Assert.True(File.Exists(installed));
				}
				finally {
					server.Kill();
					File.Delete(installed);
				}
			}
		}

		[Fact]
		public void DeactivationOfLicenseNotInstalledFails() {
			string output;
			Assert.True(Run(out output, "-deactivate", "-keyNW-9999") < 0);
			Assert.Contains("NW-9999 is not installed", output);
		}

		[Fact]
		public void LicenseNotSignedWithProductKeyIsRefused() {
			XmlDocument license = new XmlDocument();
			license.LoadXml("<License><SerialNumber>NW-3333</SerialNumber><Product>Test Product</Product></License>");
			SignedXml signedXml = new SignedXml(license);
			// The signing key is a fresh key, not the configured PublicKey, so IsSigned finds a
			// Signature element but CheckSignature fails.
			signedXml.SigningKey = new RSACryptoServiceProvider(2048);
			Reference reference = new Reference("");
			reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
			signedXml.AddReference(reference);
			signedXml.ComputeSignature();
			license.DocumentElement.AppendChild(license.ImportNode(signedXml.GetXml(), true));

			using(HttpListener listener = new HttpListener()) {
				listener.Prefixes.Add(ServerUrl);
				listener.Start();
				// Answers exactly one request in the background while Run blocks on the
				// activation.
				Task.Run(() => {
					HttpListenerContext context = listener.GetContext();
					byte[] answer = Encoding.UTF8.GetBytes(license.OuterXml);
					context.Response.OutputStream.Write(answer, 0, answer.Length);
					context.Response.Close();
				});
				string output;
				Assert.True(Run(out output, "-keyNW-3333") < 0);
				Assert.Contains("not signed with the product's key", output);
				Assert.False(File.Exists(Path.Combine(Folder, "lic-NW-3333.lic")));
			}
		}
	}
}
