// Stand-in for the part of Xamarin.Forms.Platform.Android that puts Forms pages on the phone's screen:
// the shown page appears and disappears as the top page changes, renderers named by
// [assembly: ExportRenderer] are created for its elements, touches reach them, and DisplayAlert /
// DisplayActionSheet become prompts on the phone (AndroidHost.Phone.Ask).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
	public static class FormsScreen
	{
		const int RendererWidth = 1000, RendererHeight = 200;   // pixels
		static readonly Dictionary<Element, IVisualElementRenderer> renderers = new Dictionary<Element, IVisualElementRenderer>();
		static readonly object alertListener = new object();
		static NavigationPage hooked;

		public static FormsAppCompatActivity Activity { get; private set; }
		public static Application Application { get; private set; }
		/// <summary>The page that has appeared last.</summary>
		public static Page Shown { get; private set; }

		/// <summary>The page on top: the main page, down through navigation pages to their current page.</summary>
		public static Page TopPage
		{
			get {
				var page = Application == null ? null : Application.MainPage;
				while (page is IPageContainer<Page> && ((IPageContainer<Page>)page).CurrentPage != null) page = ((IPageContainer<Page>)page).CurrentPage;
				return page;
			}
		}

		internal static void Show(FormsAppCompatActivity activity, Application application)
		{
			Activity = activity;
			Application = application;
			application.PropertyChanged += (s, e) => { if (e.PropertyName == "MainPage") Phone.Post(Refresh); };
			Refresh();
		}

		/// <summary>Brings the screen up to date: the top page appears (the one before disappears), and its elements get their renderers.</summary>
		public static void Refresh()
		{
			var nav = Application == null ? null : Application.MainPage as NavigationPage;
			if (nav != null && nav != hooked) {
				hooked = nav;
				nav.PropertyChanged += (s, e) => { if (e.PropertyName == "CurrentPage") Phone.Post(Refresh); };
			}
			var top = TopPage;
			if (top == null) return;
			if (top != Shown) {
				var old = Shown;
				Shown = top;
				if (old != null) {
					old.DescendantAdded -= OnDescendantAdded;
					old.SendDisappearing();
				}
				top.IsPlatformEnabled = true;   // alerts the page has asked for go out now
				top.DescendantAdded += OnDescendantAdded;
				if (old == null) {
					Application.MainPage.IsPlatformEnabled = true;
					Application.MainPage.SendAppearing();
				}
				top.SendAppearing();
			}
			foreach (var element in new Element[] { top }.Concat(top.Descendants()).OfType<VisualElement>().ToList()) {
				if (renderers.ContainsKey(element)) continue;
				var type = Registrar.Registered.GetHandlerTypeForObject(element);
				if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type)) continue;
				var renderer = (IVisualElementRenderer)Activator.CreateInstance(type);
				renderers[element] = renderer;
				renderer.SetElement(element);
				renderer.View.Layout(0, 0, RendererWidth, RendererHeight);
			}
		}

		static void OnDescendantAdded(object sender, ElementEventArgs e) { Phone.Post(Refresh); }

		/// <summary>The renderer made for the element, or null.</summary>
		public static IVisualElementRenderer RendererFor(Element element)
		{
			IVisualElementRenderer renderer;
			return renderers.TryGetValue(element, out renderer) ? renderer : null;
		}

		/// <summary>A finger taps the renderer's view at the given fraction of its width, half way down.</summary>
		public static void Touch(IVisualElementRenderer renderer, double fraction)
		{
			var view = renderer.View;
			var at = new int[2];
			view.GetLocationOnScreen(at);
			float x = at[0] + (float)(fraction * view.Width), y = at[1] + view.Height / 2f;
			long time = Environment.TickCount;
			view.DispatchTouchEvent(MotionEvent.Obtain(time, time, MotionEventActions.Down, x, y, 0));
			view.DispatchTouchEvent(MotionEvent.Obtain(time, time + 60, MotionEventActions.Up, x, y, 0));
		}

		/// <summary>Page.DisplayAlert and DisplayActionSheet become prompts on the phone.</summary>
		internal static void ListenForAlerts()
		{
			MessagingCenter.Subscribe<Page, AlertArguments>(alertListener, Page.AlertSignalName, (page, a) => {
				var buttons = a.Accept == null ? new[] { a.Cancel } : new[] { a.Accept, a.Cancel };
				Phone.Ask("alert", a.Title, a.Message, buttons).ContinueWith(t => Phone.Post(() => a.SetResult(a.Accept != null && t.Result == a.Accept)));
			});
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(alertListener, Page.ActionSheetSignalName, (page, a) => {
				var buttons = new[] { a.Destruction }.Concat(a.Buttons ?? new string[0]).Concat(new[] { a.Cancel }).Where(b => b != null).ToArray();
				Phone.Ask("actionsheet", a.Title, null, buttons).ContinueWith(t => Phone.Post(() => a.SetResult(t.Result)));
			});
		}
	}
}
