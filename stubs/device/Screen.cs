// The device: plays the Android host (launches the app, the user's touches, keys, GPS fixes and answers)
// and shows the top Forms page as text, its items numbered for the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using AndroidHost;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using zalraRen.forms;

namespace AndroidDevice
{
	public static class Screen
	{
		class Item { public Element Element; public object Target; public GoogleMap Map; public int Row; public string Line; }

		static readonly List<Item> items = new List<Item>();
		static StringBuilder text;
		static int shownSeen;

		/// <summary>Makes this thread the phone's main thread, starts the app, and returns the screen.</summary>
		public static string Start()
		{
			Phone.BecomeMainThread();
			// The app's private folders exist on a phone from the app's install on.
			Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
			Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
			Activities.Launch(typeof(App).Assembly);
			Settle();
			return Text();
		}

		/// <summary>Runs one command line, lets the app settle, and returns the screen (after a line "!! ..." if the command failed).</summary>
		public static string Run(string line)
		{
			string error = null;
			try { Do(line.Trim()); } catch (Exception e) { error = "!! " + (e is TargetInvocationException ? e.InnerException : e).Message + "\n"; }
			Settle();
			return error + Text();
		}

		static void Settle()
		{
			Phone.Pump(TimeSpan.FromMilliseconds(200));
			FormsScreen.Refresh();
			Phone.Pump(TimeSpan.FromMilliseconds(100));
		}

		static void Do(string line)
		{
			var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return;
			Func<int, string> rest = n => Regex.Match(line, @"^(?:\S+\s+){" + n + "}(.*)$", RegexOptions.Singleline).Groups[1].Value;
			Func<int, double> number = n => double.Parse(words[n], CultureInfo.InvariantCulture);
			bool prompting;
			lock (Phone.Prompts) prompting = Phone.Prompts.Count > 0;
			if (prompting && "tap type pick toggle date hold back".Split(' ').Contains(words[0])) throw new Exception("a prompt is open: answer it first");
			switch (words[0]) {
			case "tap":
				int n;
				if (words.Length > 1 && !int.TryParse(words[1], out n)) { Tap(Find(rest(1)), null); break; }
				Tap(Get(words), words.Length > 2 ? number(2) : (double?)null);
				break;
			case "type":
				var element = Get(words).Element;
				if (element is Entry) { ((Entry)element).Text = rest(2); ((Entry)element).SendCompleted(); }
				else if (element is Editor) { ((Editor)element).Text = rest(2); ((Editor)element).SendCompleted(); }
				else throw new Exception("not an entry or editor");
				break;
			case "pick":
				var picker = Get<Picker>(words);
				int index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, rest(2), StringComparison.OrdinalIgnoreCase)));
				if (index < 0) throw new Exception("no option " + rest(2));
				picker.SelectedIndex = index;
				break;
			case "toggle":
				var switchCell = Get(words).Target as SwitchCell;
				if (switchCell != null) switchCell.On = !switchCell.On;
				else { var toggle = Get<Switch>(words); toggle.IsToggled = !toggle.IsToggled; }
				break;
			case "date": Get<DatePicker>(words).Date = DateTime.ParseExact(words[2], "yyyy-MM-dd", CultureInfo.InvariantCulture); break;
			case "hold":
				var cell = Get(words).Target as Cell;
				var action = cell == null ? null : cell.ContextActions.FirstOrDefault(m => string.Equals(m.Text, rest(2), StringComparison.OrdinalIgnoreCase));
				if (action == null) throw new Exception("no action " + rest(2));
				((IMenuItemController)action).Activate();
				break;
			case "answer": case "photo":
				Phone.Prompt prompt;
				lock (Phone.Prompts) prompt = Phone.Prompts.LastOrDefault();
				if (prompt == null) throw new Exception("nothing to answer");
				var button = prompt.Buttons.FirstOrDefault(b => string.Equals(b, rest(1), StringComparison.OrdinalIgnoreCase));
				if (words[0] == "photo" ? prompt.Kind != "photo" : button == null) throw new Exception(words[0] == "photo" ? "no photo asked for" : "no button " + rest(1));
				Phone.Answer(button ?? rest(1));
				break;
			case "back": Activities.Back(); break;
			case "gps": Gps.Fix(number(1), number(2), words.Length > 3 ? number(3) : 0, words.Length > 4 ? (float)number(4) : 5); break;
			case "wait": Phone.Pump(TimeSpan.FromSeconds(number(1))); break;
			case "sleep": Activities.Sleep(); break;
			case "resume": Activities.Resume(); break;
			case "zoom": ((Xamarin.Forms.Maps.Android.MapRenderer)FormsScreen.RendererFor(FormsScreen.TopPage.Descendants().OfType<Xamarin.Forms.Maps.Map>().First())).Control.Map.MoveCamera(CameraUpdateFactory.ZoomTo((float)number(1))); break;   // a pinch: the map's zoom level
			default: throw new Exception("commands: tap N [X], tap TEXT, type N TEXT, pick N OPTION, toggle N, date N YYYY-MM-DD, hold N ACTION, answer BUTTON, photo PATH, back, gps LAT LNG [ALT ACC], wait SECONDS, sleep, resume, quit");
			}
		}

		static Item Get(string[] words)
		{
			int n;
			if (words.Length < 2 || !int.TryParse(words[1], out n) || n < 1 || n > items.Count) throw new Exception("no item " + (words.Length < 2 ? "" : words[1]));
			return items[n - 1];
		}

		// `tap TEXT`: the first item that shows TEXT (quoted as a whole, or starting a row or cell).
		static Item Find(string shown)
		{
			var item = items.FirstOrDefault(i => i.Line.Contains(Q(shown)) || Regex.IsMatch(i.Line, "^(row|cell) " + Regex.Escape(shown), RegexOptions.IgnoreCase));
			if (item == null) throw new Exception("nothing shows " + shown);
			return item;
		}

		static T Get<T>(string[] words) where T : Element
		{
			var element = Get(words).Element as T;
			if (element == null) throw new Exception("item " + words[1] + " is no " + typeof(T).Name.ToLowerInvariant());
			return element;
		}

		static void Tap(Item item, double? fraction)
		{
			if (fraction != null) {
				var renderer = FormsScreen.RendererFor(item.Element);
				if (renderer == null) throw new Exception("no renderer there");
				FormsScreen.Touch(renderer, fraction.Value);
				return;
			}
			var marker = item.Target as Marker;
			if (marker != null) {
				if (item.Map.InfoWindowMarker == marker) item.Map.ClickInfoWindow(marker); else item.Map.ClickMarker(marker);
			} else if (item.Target is ToolbarItem) ((IMenuItemController)item.Target).Activate();
			else if (item.Target is Cell && item.Element is ListView) ((ListView)item.Element).NotifyRowTapped(item.Row, (Cell)item.Target);
			else if (item.Target is Cell) ((ITableViewController)item.Element).Model.RowSelected(item.Target);
			else if (item.Element is Button) {
				if (!((Button)item.Element).IsEnabled) throw new Exception("button disabled");
				((Button)item.Element).SendClicked();
			} else {
				for (var e = item.Element; e != null; e = e.Parent) {
					var tap = e is View ? ((View)e).GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() : null;
					if (tap != null) { tap.SendTapped((View)e); return; }
				}
				throw new Exception("nothing to tap there");
			}
		}

		/// <summary>The screen as text: the top page (title, toolbar, numbered items), then what the phone shows and asks.</summary>
		public static string Text()
		{
			items.Clear();
			text = new StringBuilder();
			var activity = Activities.Top;
			var page = activity is FormsAppCompatActivity ? FormsScreen.TopPage : null;
			if (activity == null) Line("(app closed)");
			else if (page == null) Line("activity " + activity.GetType().Name);
			else {
				Line("== " + page.Title + " ==");
				foreach (var toolbarItem in page.ToolbarItems) Add(page, toolbarItem, "toolbar " + Q(toolbarItem.Text));
				Walk(page, null);
			}
			lock (Phone.Shown) for (; shownSeen < Phone.Shown.Count; shownSeen++) Line("shown: " + Phone.Shown[shownSeen]);
			lock (Phone.Prompts) foreach (var p in Phone.Prompts)
				Line(">> " + p.Kind + ": " + p.Title + (string.IsNullOrEmpty(p.Message) ? "" : " - " + p.Message) + "  [" + string.Join("] [", p.Buttons) + "]");
			return text.ToString();
		}

		static void Line(string line) { text.AppendLine(line); }

		static void Add(Element element, object target, string line, GoogleMap map = null, int row = 0)
		{
			items.Add(new Item { Element = element, Target = target, Map = map, Row = row, Line = line });
			Line("[" + items.Count + "] " + line);
		}

		// Shows the element and, for containers, its children in order; inside a list row (parts != null) only collects their texts.
		static void Walk(Element element, List<string> parts)
		{
			var visual = element as VisualElement;
			if (visual != null && !visual.IsVisible) return;
			var list = element as ListView;
			var table = element as TableView;
			var map = element as Xamarin.Forms.Maps.Map;
			if (list != null) {
				if (list.HeaderElement != null) Walk(list.HeaderElement, parts);
				for (int i = 0; i < list.TemplatedItems.Count; i++) Add(list, list.TemplatedItems[i], "row " + CellText(list.TemplatedItems[i]), row: i);
				if (list.FooterElement != null) Walk(list.FooterElement, parts);
			} else if (table != null) {
				foreach (var section in table.Root) {
					if (!string.IsNullOrEmpty(section.Title)) Line("-- " + section.Title);
					foreach (var cell in section) Add(table, cell, "cell " + CellText(cell));
				}
			} else if (map != null) {
				var renderer = FormsScreen.RendererFor(map) as Xamarin.Forms.Maps.Android.MapRenderer;
				var google = renderer == null || renderer.Control == null ? null : renderer.Control.Map;
				if (google == null) { Line("(map)"); return; }
				var camera = google.CameraPosition;
				Line(string.Format(CultureInfo.InvariantCulture, "(map at {0:0.#####},{1:0.#####} zoom {2})", camera.Target.Latitude, camera.Target.Longitude, camera.Zoom));
				foreach (var marker in google.Markers)
					Add(map, marker, "marker " + Q(marker.Title) + (google.InfoWindowMarker == marker ? " (info window open)" : ""), google);
			} else {
				string kind, value = Describe(element, out kind);
				if (value == null) {
					foreach (var child in ((IElementController)element).LogicalChildren) Walk(child, parts);
				} else if (parts != null) parts.Add(value);
				else Add(element, null, kind + " " + value);
			}
		}

		// What a leaf shows; null for containers.
		static string Describe(Element e, out string kind)
		{
			kind = e.GetType().Name.ToLowerInvariant();
			if (e is Label) { kind = "label"; var l = (Label)e; return Q(l.FormattedText != null ? l.FormattedText.ToString() : l.Text) + Tappable(e); }
			if (e is Button) { kind = "button"; return Q(((Button)e).Text) + (((Button)e).IsEnabled ? "" : " (disabled)"); }
			if (e is Entry) { kind = "entry"; var en = (Entry)e; return Q(en.IsPassword ? new string('*', (en.Text ?? "").Length) : en.Text) + (string.IsNullOrEmpty(en.Placeholder) ? "" : " (" + en.Placeholder + ")"); }
			if (e is Editor) { kind = "editor"; return Q(((Editor)e).Text); }
			if (e is Switch) { kind = "switch"; return ((Switch)e).IsToggled ? "on" : "off"; }
			if (e is Picker) {
				kind = "picker"; var p = (Picker)e;
				return (string.IsNullOrEmpty(p.Title) ? "" : p.Title + " ") + Q(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "") + " of " + string.Join(" | ", p.Items);
			}
			if (e is DatePicker) { kind = "date"; return ((DatePicker)e).Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }
			if (e is Image) { kind = "image"; return ImageName(((Image)e).Source) + Tappable(e); }
			if (e is WebView) {
				kind = "web"; var source = ((WebView)e).Source;
				if (source is UrlWebViewSource) return ((UrlWebViewSource)source).Url;
				var html = source is HtmlWebViewSource ? ((HtmlWebViewSource)source).Html ?? "" : "";
				var title = Regex.Match(html, "<title[^>]*>(.*?)</title>|<h\\d[^>]*>(.*?)</h\\d>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
				// its links too, where they lead (a mailto link with its subject)
				var links = Regex.Matches(html, "<a\\s[^>]*href=\"([^\"]*)\"", RegexOptions.IgnoreCase).Cast<Match>().Select(m => " link " + m.Groups[1].Value);
				return Q(Regex.Replace(title.Groups[1].Value + title.Groups[2].Value, "<[^>]*>|\\s+", " ").Trim()) + string.Concat(links);
			}
			if (e is ActivityIndicator) { kind = "busy"; return ((ActivityIndicator)e).IsRunning ? "..." : null; }
			if (e is RatingView) { kind = "rating"; return ((RatingView)e).StarRating.ToString("0.#", CultureInfo.InvariantCulture) + " stars"; }
			return null;
		}

		static string CellText(Cell cell)
		{
			string s;
			if (cell is SwitchCell) s = ((SwitchCell)cell).Text + ": " + (((SwitchCell)cell).On ? "on" : "off");
			else if (cell is EntryCell) s = ((EntryCell)cell).Label + ": " + Q(((EntryCell)cell).Text);
			else if (cell is TextCell) s = ((TextCell)cell).Text + (string.IsNullOrEmpty(((TextCell)cell).Detail) ? "" : " / " + ((TextCell)cell).Detail);
			else if (cell is ViewCell) { var parts = new List<string>(); if (((ViewCell)cell).View != null) Walk(((ViewCell)cell).View, parts); s = string.Join(" / ", parts); }
			else s = cell.ToString();
			return cell.HasContextActions ? s + " (hold: " + string.Join(", ", cell.ContextActions.Select(m => m.Text)) + ")" : s;
		}

		static string Tappable(Element e)
		{
			for (; e != null && !(e is Page); e = e.Parent)
				if (e is View && ((View)e).GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return " (tap)";
			return "";
		}

		static string ImageName(ImageSource source)
		{
			var name = SourceName(source);
			return Path.IsPathRooted(name) ? Path.GetFileName(name) : name;
		}

		static string SourceName(ImageSource source)
		{
			if (source is FileImageSource) return ((FileImageSource)source).File;
			if (source is UriImageSource) return ((UriImageSource)source).Uri.ToString();
			if (source is StreamImageSource) return NameIn(((StreamImageSource)source).Stream, 3) ?? "(picture)";
			return source == null ? "(none)" : source.GetType().Name;
		}

		// A stream image has no name, but the code that opens it names the file: a string in its code or one it closes over.
		static string NameIn(object o, int depth)
		{
			var d = o as Delegate;
			if (d == null || depth == 0) return null;
			var body = d.Method.GetMethodBody();
			var il = body == null ? new byte[0] : body.GetILAsByteArray();
			for (int i = 0; i + 4 < il.Length; i++)
				if (il[i] == 0x72 && il[i + 4] == 0x70)   // ldstr
					try { var s = d.Method.Module.ResolveString(BitConverter.ToInt32(il, i + 1)); if (s.Contains(".")) return s; } catch (ArgumentException) { }
			if (d.Target == null) return null;
			foreach (var field in d.Target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				var value = field.GetValue(d.Target);
				var name = value as string ?? NameIn(value, depth - 1);
				if (name != null) return name;
			}
			return null;
		}

		static string Q(string s) { return "\"" + s + "\""; }
	}

	static class Program
	{
		static void Main()
		{
			Console.WriteLine(Screen.Start());
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
				Console.WriteLine("> " + line);
				Console.WriteLine(Screen.Run(line));
			}
			Environment.Exit(0);
		}
	}
}
