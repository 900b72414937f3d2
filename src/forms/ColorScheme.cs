/*
 * Builds one set of implicit styles that gives pages, lists, frames, tables, navigation bars,
 * pickers and several text controls the shared background and text colors below, then installs it
 * as the application's resources. The static color fields supply the values, so they must hold the
 * wanted colors before InitializeColorScheme runs.
 */
using Xamarin.Forms;

namespace zalraRen.forms
{
	public class ColorScheme
	{
		/// <summary>
		/// Implicit styles, keyed by type only, apply to every instance of exactly that type; the
		/// dictionary built here becomes the application's resources.
		/// </summary>
		public static void InitializeColorScheme() {
			// A new dictionary is built on each call, and the assignment at the end replaces all
			// resources the application held before.
			ResourceDictionary rd = new ResourceDictionary();
			rd.Add (new Style (typeof(OLContentPage)) {
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = DefaultBackgroundColor}
				}
			});

			rd.Add (new Style (typeof(ListView)) {
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = DefaultBackgroundColor}
				}
			});

			// Frames also get a yellow outline, the one color here that does not come from the
			// fields below.
			rd.Add (new Style (typeof(Frame)) {
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = DefaultBackgroundColor},
					new Setter { Property = Frame.OutlineColorProperty, Value = Color.Yellow},
				}
			});

			rd.Add (new Style (typeof(TableView)) {
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = DefaultBackgroundColor}
				}
			});

			// Navigation pages set both the bar and the page background, and bar titles use the
			// same text color as labels.
			rd.Add(new Style(typeof(NavigationPage)) {
				Setters =
				{
					new Setter { Property = NavigationPage.BarBackgroundColorProperty, Value = DefaultBackgroundColor},
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = DefaultBackgroundColor},
					new Setter { Property = NavigationPage.BarTextColorProperty, Value = DefaultTextColor},
				}
			});

			rd.Add (new Style (typeof(Label)) {
				Setters =
				{
					new Setter { Property = Label.TextColorProperty, Value = DefaultTextColor}
				}
			});

			rd.Add (new Style (typeof(Entry)) {
				Setters =
				{
					new Setter { Property = Entry.TextColorProperty, Value = DefaultTextColor}
				}
			});

			rd.Add (new Style (typeof(Editor)) {
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = DefaultBackgroundColor }
				}
			});

			rd.Add (new Style (typeof(TextCell)) {
				Setters =
				{
					new Setter { Property = TextCell.TextColorProperty, Value = DefaultTextColor}
				}
			});

			rd.Add (new Style (typeof(Picker)) {
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = DefaultBackgroundColor}
				}
			});

			rd.Add (new Style (typeof(OLDatePicker)) {
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = DefaultBackgroundColor}
				}
			});

			App.theApp.Resources = rd;
		}

		/// <summary>
		/// Static initializers run in textual order, so LightGray must stay above
		/// HeaderBackgroundColor, which copies its value. Color is a value type, so later changes
		/// to these fields do not reach styles or views already built.
		/// </summary>
		public static Color LightGray = new Color (0.8, 0.8, 0.8);
		public static Color HeaderBackgroundColor = LightGray;
		public static Color DefaultBackgroundColor = Color.White;
		public static Color DefaultTextColor = Color.Black;
		public static Color ListViewItemTextColor = Color.Black;
	}
}
