// Stand-in for Reachability.Net (Xamarin.Android): a host is reachable when a TCP connection to it
// ("name" or "name:port", port 443 by default) opens within a short time.
using System;
using System.Net.Sockets;

namespace Reachability
{
	/// <summary>Only here so that the namespace exists (ObjectSynchronizer.cs imports it).</summary>
	public static class ReachabilityInfo
	{
	}
}

namespace Reachability.Net
{
	public interface IReachability
	{
		bool IsHostReachable(string host);
	}
}

namespace Reachability.Net.XamarinAndroid
{
	public class Reachability : global::Reachability.Net.IReachability
	{
		public Reachability(string testUrl) { TestUrl = testUrl; }

		public string TestUrl { get; private set; }

		public bool IsHostReachable(string host)
		{
			if (string.IsNullOrEmpty(host)) return false;
			host = host.Split('/')[0];
			int port = 443, colon = host.LastIndexOf(':');
			if (colon > 0 && int.TryParse(host.Substring(colon + 1), out port)) host = host.Substring(0, colon);
			else port = 443;
			try {
				using (var client = new TcpClient()) {
					var connect = client.ConnectAsync(host, port);
					return connect.Wait(TimeSpan.FromSeconds(3)) && client.Connected;
				}
			}
			catch (Exception) { return false; }
		}
	}
}
