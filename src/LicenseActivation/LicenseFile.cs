using System;
using System.IO;
using System.Xml;
using Alternet.Common.License;

namespace LicenseActivation {
	/// <summary>
	/// Represents the license file.
	/// </summary>
	public class LicenseFile {

		private XmlDocument licenseContent;
		private string location;
		private string originalLocation;

		/// <summary>
		/// Gets the original path of the license file to which the license content
		/// initially loaded.
		/// </summary>
		public string OriginalLocation {
			get { return originalLocation; }
		}

		/// <summary>
		/// Gets the path of the license file to which the license content was loaded.
		/// </summary>
		public string Location {
			get { return location; }
		}

		/// <summary>
		/// Gets the content of this <see cref="LicenseFile"/>.
		/// </summary>
		internal XmlDocument LicenseContent {
			get { return licenseContent; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseFile"/> class.
		/// </summary>
		public LicenseFile() {
			// Content stays null until Load or FromXmlString succeeds. ToXmlString and Save throw
			// until then.
			licenseContent = null;
		}

		/// <summary>
		/// Reads the specified license file and loads its XML content in the 
		/// <see cref="LicenseFile"/> instance.
		/// </summary>
		/// <param name="fileName">The license file name.</param>
		public LicenseFile(string fileName) {
			Load(fileName);
		}

		/// <summary>
		/// Loads the this <see cref="LicenseFile"/> from the specified 
		/// <paramref name="content"/>.
		/// </summary>
		/// <param name="content">The <see cref="LicenseFile"/> content.</param>
		/// <exception cref="ExtendedLicenseException">
		/// The content is not valid XML file.
		/// </exception>
		public void FromXmlString(string content) {
			// Parses into a local document so that a parse failure leaves the current content
			// unchanged. Location is not set, so the parameterless Save throws until
			// Save(fileName) or Load has run.
			XmlDocument doc = new XmlDocument();
			try {
				doc.LoadXml(content);
			}
			catch(Exception ex) {
				throw new ExtendedLicenseException(
					"The license file is not valid XML file", ex);
			}
			licenseContent = doc;
		}

		/// <summary>
		/// Converts this <see cref="LicenseFile"/> to the string representation.
		/// </summary>
		/// <returns>The string representation of this <see cref="LicenseFile"/></returns>
		public string ToXmlString() {
			if(licenseContent == null) {
				throw new ExtendedLicenseException(
					"The license file has not been initalized. Please load a license file using the Load method");
			}
			return LicenseContent.OuterXml;
		}

		/// <summary>
		/// Saves this license file to location loaded from.
		/// </summary>
		public void Save() {
			// Requires a location from Load or Save(fileName). Content loaded only by
			// FromXmlString has none.
			if(string.IsNullOrEmpty(location)) {
				throw new ExtendedLicenseException(
					"The license file has not been initalized. Please load a license file using the Load method");
			}
			Save(location);
		}

		/// <summary>
		/// Saves this license file to the specified path.
		/// </summary>
		/// <param name="fileName">The file name to save this <see cref="LicenseFile"/> to.</param>
		public void Save(string fileName) {
			if(licenseContent == null) {
				throw new ExtendedLicenseException(
					"The license file has not been initalized. Please load a license file using the Load method");
			}

			// File.Create truncates an existing file. WriteLine appends a trailing newline after
			// the XML.
			using(StreamWriter sw = new StreamWriter(File.Create(fileName))) {
				sw.WriteLine(LicenseContent.OuterXml);
			}

			// Now update the file to which this license was loaded
			location = fileName;
		}

		/// <summary>
		/// Reads the specified license file and loads its XML content in the 
		/// LicenseFile instance.
		/// </summary>
		/// <param name="fileName">The license file name.</param>
		/// <exception cref="System.ArgumentException">
		/// The file name is empty.
		/// </exception>
		/// <exception cref="ExtendedLicenseException">
		/// The license file not found or is not valid XML.
		/// </exception>
		public void Load(string fileName) {
			// Every check and the parse happen before any field is assigned, so a failed Load
			// keeps the previous state.
			if(string.IsNullOrEmpty(fileName)) {
				throw new ArgumentException(
					"The parameter fileName cannot be empty", "fileName");
			}

			if(!File.Exists(fileName)) {
				throw new ExtendedLicenseException(
					"The license file doesn't exists");
			}

			XmlDocument doc = new XmlDocument();
			try {
				doc.Load(fileName);
			}
			catch(Exception ex) {
				throw new ExtendedLicenseException(
					"The license file is not valid XML file", ex);
			}

			location = fileName;
			// Only Load sets OriginalLocation. Save(fileName) later changes Location alone.
			originalLocation = fileName;
			licenseContent = doc;
		}
	}
}
