// Stand-in for the licence server, which can't be had here: it answers every request with an
// <Error> that names the command and the serial number it received, so no activation or
// deactivation ever passes. Usage: LicenseServer.exe [prefix], default http://localhost:5088/.
using System;
using System.Net;
using System.Security;
using System.Text;

namespace LicenseServerStandIn {
	static class Program {
		/// <summary>
		/// Listens on the given prefix and refuses every request.
		/// </summary>
		static void Main(string[] args) {
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://localhost:5088/");
			listener.Start();
			Console.WriteLine("Stand-in licence server listening on " + string.Join(" ", listener.Prefixes));
			while(true) {
				HttpListenerContext context = listener.GetContext();
				string command = context.Request.Url.AbsolutePath.Trim('/');
				string serial = context.Request.QueryString["serial"];
				Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url);
				byte[] answer = Encoding.UTF8.GetBytes(string.Format("<Error>The licence server refuses to {0} license {1}</Error>",
					SecurityElement.Escape(command), SecurityElement.Escape(serial)));
				context.Response.ContentType = "text/xml; charset=utf-8";
				context.Response.OutputStream.Write(answer, 0, answer.Length);
				context.Response.Close();
			}
		}
	}
}
