// Stand-in for Flurry Analytics (Flurry.Analytics and Flurry.Analytics.Portable): writes what it is
// given to the console.
using System;
using Android.Content;

namespace Flurry.Analytics
{
	public static class FlurryAgent
	{
		/// <summary>
		/// Init only writes to the console here, while the real Flurry agent reports sessions to
		/// its analytics service.
		/// </summary>
		public static void Init(Context context, string apiKey) { Console.WriteLine("Flurry: init " + apiKey); }
		public static void OnStartSession(Context context) { Console.WriteLine("Flurry: start session " + context.GetType().Name); }
		public static void OnEndSession(Context context) { Console.WriteLine("Flurry: end session " + context.GetType().Name); }
	}
}

namespace Flurry.Analytics.Portable
{
	public static class AnalyticsApi
	{
		public static void SetLocation(float latitude, float longitude, float accuracy)
		{
			Console.WriteLine("Flurry: location " + latitude + ", " + longitude + " ±" + accuracy);
		}
	}
}
