using System;

namespace LicenseActivation {
	/// <summary>
	/// The exception that is thrown when a license cannot be loaded, activated or deactivated.
	/// </summary>
	public class ExtendedLicenseException : Exception {
		/// <summary>
		/// Initializes a new instance of the <see cref="ExtendedLicenseException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public ExtendedLicenseException(string message)
			: base(message) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExtendedLicenseException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that caused this one.</param>
		public ExtendedLicenseException(string message, Exception innerException)
			: base(message, innerException) {
		}
	}
}
