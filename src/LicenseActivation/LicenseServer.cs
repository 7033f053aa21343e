using System;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Text;

namespace LicenseActivation {
	public class LicenseServer {
		private string apiUrl;
		private IWebProxy proxy;

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseServer"/> class.
		/// </summary>
		/// <param name="url">The url.</param>
		/// <param name="proxy">The proxy.</param>
		public LicenseServer(string url, IWebProxy proxy) {
			apiUrl = url;
			this.proxy = proxy;

			// Process-wide setting that replaces the protocol set for all later connections, not
			// just this instance's.
			ServicePointManager.SecurityProtocol =
				SecurityProtocolType.Tls12;
		}

		/// <summary>
		/// Sends the API request.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns></returns>
		/// <exception cref="ExtendedLicenseException">
		/// The LicenseSpot server cannot be reached at this time
		/// </exception>
		public string SendApiRequest(string url) {
			try {
				WebClient wc = new WebClient();
				if(proxy != null) {
					wc.Proxy = proxy;
				}
				wc.Encoding = Encoding.UTF8;
				// The relative part is appended as-is, with no separator added.
				return wc.DownloadString(apiUrl + url);
			}
			catch {
				throw new ExtendedLicenseException(
					"The LicenseSpot server cannot be reached at this time");
			}
		}

		public string SendApiRequest2(string url) {
			// ASCII encoding turns non-ASCII characters into '?'.
			byte[] data = new ASCIIEncoding().GetBytes(url);

			WebRequest request = WebRequest.Create(apiUrl + url);

			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			// The timeout is in milliseconds, so 180000 ms is three minutes.
			request.Timeout = 180000;
			// Must be set before GetRequestStream is called.
			request.ContentLength = data.Length;

			if(proxy != null) {
				request.Proxy = proxy;
			}
			else {
				// Setting null bypasses the default system proxy entirely, unlike SendApiRequest,
				// which keeps the default.
				request.Proxy = null;
			}

			// The request stream is disposed before GetResponse, which completes the upload.
			using(Stream requestStream = request.GetRequestStream()) {
				requestStream.Write(data, 0, data.Length);
			}

			string result = String.Empty;
			using(WebResponse response = request.GetResponse()) {
				using(StreamReader sr = new StreamReader(response.GetResponseStream())) {
					result = sr.ReadToEnd();
					sr.Close();
				}
			}
			return result;
		}
	}
}
