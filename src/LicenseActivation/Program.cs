namespace LicenseActivation {
	static class Program {
		/// <summary>
		/// Runs the command given on the command line and returns its status as the exit code.
		/// </summary>
		static int Main(string[] args) {
			// The parser's status becomes the process exit code; failures are negative.
			return ActivationCmdLineParser.ParseArgs(args);
		}
	}
}
