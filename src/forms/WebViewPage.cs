/*
 * Shows a page with the given title and a web view that loads the given URL and fills a stack
 * layout.
 */
using Xamarin.Forms;

namespace zalraRen.forms
{
	public class WebViewPage : OLContentPage
	{


		public WebViewPage (string title, string url)
		{
			Title = title;

			StackLayout stack = new StackLayout ();
			stack.Children.Add (new WebView () {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Source = url
			});
			this.Content = stack;
		}
	}
}
