using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace zalraRen.Tests
{
	/// <summary>
	/// The server replacement on a free loopback port, one for a test class.
	/// </summary>
	public sealed class ServerFixture : IDisposable
	{
		readonly Process process;
		public string Url { get; private set; }

		public ServerFixture()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			var data = Path.Combine(Path.GetTempPath(), "zalraren-test-server-" + Guid.NewGuid().ToString("N"));
			process = Harness.Mono("zalraRen.Server.exe", "--port " + port + " --data " + data, null);
			string line;
			while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening")) { }
			Assert.NotNull(line);
			Url = "http://127.0.0.1:" + port;
			// Keeps reading so the server never blocks on a full pipe (Mono refuses BeginOutputReadLine after ReadLine).
			Task.Run(() => { while ((line = process.StandardOutput.ReadLine()) != null) lock (log) log.AppendLine(line); });
		}

		readonly StringBuilder log = new StringBuilder();
		/// <summary>What the server printed after it started: a line for each request.</summary>
		public string Log { get { lock (log) return log.ToString(); } }

		public void Dispose()
		{
			try { process.Kill(); } catch (InvalidOperationException) { }
		}
	}

	public static class Harness
	{
		public static string Dir { get { return AppDomain.CurrentDomain.BaseDirectory; } }

		public static Process Mono(string exe, string arguments, Action<ProcessStartInfo> setUp)
		{
			var info = new ProcessStartInfo("mono", Path.Combine(Dir, exe) + " " + arguments) {
				UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = Dir
			};
			setUp?.Invoke(info);
			return Process.Start(info);
		}

		/// <summary>A fresh phone: a new HOME folder.</summary>
		public static string NewHome()
		{
			var home = Path.Combine(Path.GetTempPath(), "zalraren-test-home-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			return home;
		}

		/// <summary>
		/// Starts the app on the device (stubs/device) with the given HOME and server, types the commands
		/// one a line as a user would, and returns all the device showed.
		/// </summary>
		public static string Device(string home, string server, params string[] commands)
		{
			var device = Mono("device.exe", "", info => {
				info.EnvironmentVariables["HOME"] = home;
				info.EnvironmentVariables["ZALRAREN_SERVER"] = server ?? "http://127.0.0.1:9";
			});
			var output = device.StandardOutput.ReadToEndAsync();
			foreach (var command in commands) device.StandardInput.WriteLine(command);
			device.StandardInput.WriteLine("quit");
			device.StandardInput.Close();
			if (!device.WaitForExit(180000)) { device.Kill(); throw new TimeoutException("device: " + output.Result); }
			return output.Result;
		}

		/// <summary>What the device showed after its n-th command (1-based; 0 is the start).</summary>
		public static string Screen(string shown, int n)
		{
			return shown.Split(new[] { "\n> " }, StringSplitOptions.None)[n];
		}

		/// <summary>Commands in order, from single commands and arrays of them.</summary>
		public static string[] Steps(params object[] parts)
		{
			return parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();
		}

		/// <summary>The screen the device showed after the last command.</summary>
		public static string LastScreen(string shown)
		{
			int last = shown.LastIndexOf("\n> ", StringComparison.Ordinal);
			return last < 0 ? shown : shown.Substring(last);
		}
	}
}
