// Stand-in for the Android half of Xamarin.Forms (Xamarin.Forms.Platform.Android): Forms.Init and
// Forms.Context, the platform services it gives Xamarin.Forms (main thread, timers, OpenUri, named
// sizes, hashes), its system resources provider and ExportRendererAttribute.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Phone = AndroidHost.Phone;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}

	public static class Forms
	{
		public static global::Android.Content.Context Context { get; private set; }
		public static bool IsInitialized { get; private set; }

		public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
		{
			Context = activity;
			if (IsInitialized) return;
			IsInitialized = true;
			Device.PlatformServices = new PlatformServices();
			Device.Info = new PhoneInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.RegisterSingleton<ISystemResourcesProvider>(new ResourcesProvider());
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
			AndroidHost.FormsScreen.ListenForAlerts();
		}

		class ResourcesProvider : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() { return new ResourceDictionary(); }
		}

		class PhoneInfo : DeviceInfo
		{
			/// <summary>
			/// A fixed 1080 by 2160 screen at scale 3, unlike the real one, which reads the
			/// display.
			/// </summary>
			public override Size PixelScreenSize { get { return new Size(1080, 2160); } }
			public override Size ScaledScreenSize { get { return new Size(360, 720); } }
			public override double ScalingFactor { get { return 3; } }
		}

		class NoTicker : Ticker
		{
			/// <summary>
			/// The ticker never ticks, so Forms animations stay still; the real one ticks with
			/// Android's animator.
			/// </summary>
			protected override void EnableTimer() { }
			protected override void DisableTimer() { }
		}

		class PlatformServices : IPlatformServices
		{
			public bool IsInvokeRequired { get { return !Phone.IsMainThread; } }
			public OSAppTheme RequestedTheme { get { return OSAppTheme.Light; } }
			public string RuntimePlatform { get { return Device.Android; } }
			public void BeginInvokeOnMainThread(Action action) { Phone.Post(action); }
			public Ticker CreateTicker() { return new NoTicker(); }
			public Assembly[] GetAssemblies() { return AppDomain.CurrentDomain.GetAssemblies(); }
			public string GetHash(string input) { return GetMD5Hash(input); }
			public string GetMD5Hash(string input)
			{
				using (var md5 = MD5.Create())
					return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
			}
			public Color GetNamedColor(string name) { return Color.Default; }
			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
			{
				switch (size) {
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: case NamedSize.Subtitle: return 16;
				case NamedSize.Caption: return 12;
				case NamedSize.Title: return 24;
				case NamedSize.Header: return 96;
				default: return 14;
				}
			}
			/// <summary>
			/// Every view measures 100 by 40; the real service measures the native view.
			/// </summary>
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) { return new SizeRequest(new Size(100, 40)); }
			public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) { return new HttpClient().GetStreamAsync(uri); }
			public IIsolatedStorageFile GetUserStoreForApplication() { throw new NotSupportedException(); }
			/// <summary>
			/// Only shows the address on the phone; the real one starts an activity to open it.
			/// </summary>
			public void OpenUriAction(Uri uri) { Phone.Show("open " + uri); }
			public void QuitApplication() { }
			// Like Android's Handler.PostDelayed: the callback runs on the main thread and is posted again while it returns true.
			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				Task.Delay(interval).ContinueWith(t => Phone.Post(() => { if (callback()) StartTimer(interval, callback); }));
			}
		}
	}
}
