using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Alternet.Common.License;

namespace LicenseActivation {
	/// <summary>
	/// Represents the license read from a <see cref="LicenseFile"/> or activated on the license server.
	/// </summary>
	public class ExtendedLicense {
		private LicenseFile licenseFile;
		private string publicKey;

		/// <summary>
		/// Gets or sets the RSA public key (XML) that the licenses from the server are signed with.
		/// </summary>
		public string PublicKey {
			get { return publicKey; }
			set { publicKey = value; }
		}

		/// <summary>
		/// Gets the license file this license was read from.
		/// </summary>
		public LicenseFile LicenseFile {
			get { return licenseFile; }
		}

		/// <summary>
		/// Gets the serial number of this license.
		/// </summary>
		public string SerialNumber {
			get { return GetProperty("SerialNumber"); }
		}

		/// <summary>
		/// Gets whether this license is a trial license.
		/// </summary>
		public bool IsTrial {
			// Only the exact text "true" counts; "True" or a missing element gives false.
			get { return GetProperty("IsTrial") == "true"; }
		}

		/// <summary>
		/// Reads this license from the specified license file.
		/// </summary>
		/// <param name="licenseFile">The license file.</param>
		public void FromLicenseFile(LicenseFile licenseFile) {
			this.licenseFile = licenseFile;
		}

		/// <summary>
		/// Gets the value of the specified license property.
		/// </summary>
		/// <param name="name">The property name.</param>
		/// <returns>The property value, or null when the license has no such property.</returns>
		public string GetProperty(string name) {
			// Throws NullReferenceException before a license file is set. The indexer looks only
			// at direct children of the root.
			XmlElement element = licenseFile.LicenseContent.DocumentElement[name];
			return element == null ? null : element.InnerText;
		}

		/// <summary>
		/// Activates the license with the specified serial number on the license server.
		/// </summary>
		/// <param name="serialNumber">The license serial number.</param>
		/// <param name="generateLicenseFile">Whether to save the license into the license folder.</param>
		/// <param name="licenseFileName">The license file name, without extension.</param>
		/// <exception cref="ExtendedLicenseException">
		/// The server refused the activation, cannot be reached, or sent a license that is not signed with <see cref="PublicKey"/>.
		/// </exception>
		public void Activate(string serialNumber, bool generateLicenseFile, string licenseFileName) {
			// Checking for Error first lets the server's own refusal message reach the user.
			LicenseFile answer = SendRequest("activate", serialNumber);
			XmlElement root = answer.LicenseContent.DocumentElement;
			if(root.Name == "Error")
				throw new ExtendedLicenseException(root.InnerText);
			if(!IsSigned(answer.LicenseContent))
				throw new ExtendedLicenseException("The license is not signed with the product's key");

			// The license is replaced only after both checks pass, so a refused or unsigned answer
			// keeps the previous license and writes no file.
			licenseFile = answer;
			if(generateLicenseFile) {
				string folder = LicenseActivator.GetLicenseFolder();
				Directory.CreateDirectory(folder);
				licenseFile.Save(Path.Combine(folder, licenseFileName + ".lic"));
			}
		}

		/// <summary>
		/// Deactivates this license on the license server.
		/// </summary>
		/// <returns>false if the server refused the deactivation; otherwise, true.</returns>
		public bool Deactivate() {
			// Any answer whose root is not <Error> counts as success.
			return SendRequest("deactivate", SerialNumber).LicenseContent.DocumentElement.Name != "Error";
		}

		static LicenseFile SendRequest(string command, string serialNumber) {
			LicenseServer server = new LicenseServer(ConfigurationManager.AppSettings["LicenseServerUrl"], null);
			LicenseFile answer = new LicenseFile();
			// The values are escaped so a serial containing & or = stays one query parameter; a
			// null serial throws.
			answer.FromXmlString(server.SendApiRequest(string.Format("{0}?serial={1}&hardwareid={2}", command,
				Uri.EscapeDataString(serialNumber), Uri.EscapeDataString(HardwareProfile.GetHardwareId()))));
			return answer;
		}

		bool IsSigned(XmlDocument document) {
			XmlNodeList signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
			if(signatures.Count == 0)
				return false;
			SignedXml signedXml = new SignedXml(document);
			signedXml.LoadXml((XmlElement)signatures[0]);
			using(RSACryptoServiceProvider rsa = new RSACryptoServiceProvider()) {
				// The signature is checked against PublicKey, not against a key carried in the
				// document, so a license signed with another key fails.
				rsa.FromXmlString(publicKey);
				return signedXml.CheckSignature(rsa);
			}
		}
	}
}
