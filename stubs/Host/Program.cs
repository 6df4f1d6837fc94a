// Stand-in for the Android host's start of the app: the launcher starts the app's launcher activity
// (SplashScreen), which starts MainActivity, which loads the App, all through the Android stand-in.
// After each step the screen is printed as text: the page on top (its title, its tabs, labels, entries,
// editors, buttons, switches, toolbar items, cells, list rows and group headers, the rows of a foldable
// list, the text of a web view, a chart's series, a map's pins, a report preview's fields, the current
// item of a carousel; what is disabled or invalid, and a badge's count) and any open dialog, which holds
// the screen; when another activity is on top (the PDF viewer, or a device app such as the camera), its
// title, its menu items (by title or icon name), its texts and the numbers of its grid's pictures.
// Commands come from standard input, one a line, and act as a finger would: "tap TEXT" (a dialog
// choice, a menu item or grid item N of the activity on top, a tab, or a button, cell, toolbar item,
// switch or row showing TEXT; an image button shows its text or else its image's name; a row is tapped
// where it shows TEXT, or on its first text; "tap ROW / PART" taps PART in the row that shows ROW, or
// has it typed, or else row number ROW, of a list or of a repeater's items), "hold TEXT" and "hold ROW
// / PART" (a long press), "enter TEXT VALUE" and "enter ROW / TEXT VALUE" (the entry or editor with
// that placeholder or text, "entry" or "editor" for an empty one without a placeholder, or the open
// prompt; without VALUE it is emptied), "swipe left" and "swipe right" (a carousel's or the PDF
// viewer's next and previous item), "wait SECONDS" (the app goes on), "back" and "quit"; the screen is
// printed after each. When a device app asks (it prints its request),
// the next line answers it: "pick PATH" (the file the camera, the gallery or the file picker gives
// back), "scan TEXT" (what the barcode scanner read), "redirect URL" (where the browser goes next, such
// as the app's sign-in redirect com.galtadex.talriza:/oauth?code=...&state=...), "code TEXT" (the code
// the Google Drive sign-in gets back), or "cancel" (or "back"). The run ends at "quit", at the end of
// the input, or when the app ends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.App;
using Android.OS;
using Galtadex.Mobile;
using Galtadex.Mobile.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Host
{
    public static class Program
    {
        private static readonly object _requestLock = new object();
        private static TaskCompletionSource<string> _request;
        private static string _requestVerb;
        private static readonly ConditionalWeakTable<object, View> _carouselItems = new ConditionalWeakTable<object, View>();

        /// <summary>
        /// A row of a list: its cell (a group's header cell for a header), its group and its place.
        /// </summary>
        private sealed record Row(ListView List, Cell Cell, int Group, int Index);

        /// <summary>
        /// A row of a foldable list as its renderer shows it: a group header (its title view) or a
        /// row of the group (its cell's container).
        /// </summary>
        private sealed record FoldedRow(Android.Views.View View, ViewCell Cell);

        /// <summary>
        /// A field that a report preview draws on its page, which a tap edits.
        /// </summary>
        private sealed record Field(TalriZa.Controls.PdfView View, TalriZa.Model.Editable Editable);

        public static async Task<int> Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            Android.StandIn.ActivityAnswer = intent => WaitForAnswer(GivesFile(intent) ? "pick PATH" : "scan TEXT");
            Android.StandIn.BrowserAnswer = address => WaitForAnswer("redirect URL");
            Google.Apis.Auth.OAuth2.GoogleWebAuthorizationBroker.CodeReceiver = address => Task.Run(() =>
            {
                Console.WriteLine("Google sign-in: " + address);
                return WaitForAnswer("code TEXT");
            });
            GaugeSimulation.SimulatedGauges.Install();
            Assembly.Load("TalriZa.Droid");
            var launcher = ActivityStack.FindLauncher();
            if (launcher == null)
            {
                Console.Error.WriteLine("No launcher activity found.");
                return 1;
            }
            await ActivityStack.Launch(launcher);
            await Settle();

            string line;
            // The lines are read off the main thread, which goes on running the app while the host waits.
            while ((line = await Task.Run(Console.ReadLine)) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                if (line == "quit")
                {
                    break;
                }
                if (line.StartsWith("wait ") && double.TryParse(line.Substring(5), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
                {
                    await Task.Delay(TimeSpan.FromSeconds(seconds));
                }
                else if (!await OnMainThread(() => Run(line)))
                {
                    Console.WriteLine("(nothing to " + line + ")");
                }
                await Settle();
                if (ActivityStack.Top == null)
                {
                    break;
                }
            }
            return 0;
        }

        private static bool Run(string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "back":
                    // The back button closes the dialog on top first, as on Android.
                    if (!Answer(null, null))
                    {
                        if (Dialog.Showing.LastOrDefault() is Dialog dialog)
                        {
                            dialog.Cancel();
                        }
                        else
                        {
                            ActivityStack.Back();
                        }
                    }
                    return true;
                case "pick":
                    return rest.Length > 0 && Answer("pick", Path.GetFullPath(rest));
                case "scan":
                case "redirect":
                case "code":
                    return rest.Length > 0 && Answer(verb, rest);
                case "cancel":
                    return Answer(null, null);
                case "tap":
                    return Tap(rest);
                case "hold":
                    // An open dialog holds the screen: no gesture reaches what is under it.
                    return Dialog.Showing.Count == 0 && Hold(rest);
                case "enter":
                    return Enter(rest);
                case "swipe":
                    return Dialog.Showing.Count == 0 && Swipe(rest);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Whether the device app gives a file (the camera, the gallery, the file picker) rather than
        /// a text (the scanner).
        /// </summary>
        private static bool GivesFile(Android.Content.Intent intent)
        {
            return intent.Action == Android.Provider.MediaStore.ActionImageCapture
                || intent.Action == Android.Content.Intent.ActionPick
                || intent.Action == Android.Content.Intent.ActionGetContent;
        }

        /// <summary>
        /// Waits, off the main thread, for the line that answers a device app: the verb given (with
        /// its value), "cancel" or "back" (null).
        /// </summary>
        private static string WaitForAnswer(string answer)
        {
            var request = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_requestLock)
            {
                _request = request;
                _requestVerb = answer.Split(' ')[0];
            }
            Console.WriteLine("(answer with \"" + answer + "\" or \"cancel\")");
            return request.Task.Result;
        }

        /// <summary>
        /// Answers the device app that waits, when it waits for that verb (any, for null); false
        /// when none waits.
        /// </summary>
        private static bool Answer(string verb, string value)
        {
            TaskCompletionSource<string> request;
            lock (_requestLock)
            {
                if (_request == null || (verb != null && verb != _requestVerb))
                {
                    return false;
                }
                request = _request;
                _request = null;
            }
            request.SetResult(value);
            return true;
        }

        /// <summary>
        /// Runs the action on the main thread; the caller goes on off it.
        /// </summary>
        private static Task<T> OnMainThread<T>(Func<T> action)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            new Handler(Looper.MainLooper).Post(() =>
            {
                try
                {
                    done.SetResult(action());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>
        /// Waits until the screen has stopped changing (at most ten seconds), then prints it.
        /// </summary>
        private static async Task Settle()
        {
            var watch = Stopwatch.StartNew();
            var text = await OnMainThread(Describe);
            var stableSince = watch.ElapsedMilliseconds;
            while (watch.ElapsedMilliseconds - stableSince < 1500 && watch.ElapsedMilliseconds < 10000)
            {
                await Task.Delay(100);
                var now = await OnMainThread(Describe);
                if (now != text)
                {
                    text = now;
                    stableSince = watch.ElapsedMilliseconds;
                }
            }
            Console.Write(text);
        }

        private static Page TopPage()
        {
            Page page = Xamarin.Forms.Application.Current?.MainPage;
            if (page == null)
            {
                return null;
            }
            var modal = page.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                page = modal;
            }
            while (true)
            {
                if (page is NavigationPage navigation && navigation.CurrentPage != null)
                {
                    page = navigation.CurrentPage;
                }
                else if (page is MultiPage<Page> multi && multi.CurrentPage != null)
                {
                    page = multi.CurrentPage;
                }
                else
                {
                    return page;
                }
            }
        }

        /// <summary>
        /// The tabbed page whose tab the page is (inside its navigation page or not), or null.
        /// </summary>
        private static MultiPage<Page> Tabs(Page page)
        {
            return page.Parent as MultiPage<Page> ?? (page.Parent as NavigationPage)?.Parent as MultiPage<Page>;
        }

        /// <summary>
        /// The toolbar items shown over the page: those of the page and of the tabbed page it is in.
        /// </summary>
        private static IEnumerable<ToolbarItem> ToolbarItems(Page page)
        {
            var tabs = Tabs(page);
            return tabs == null ? page.ToolbarItems : tabs.ToolbarItems.Concat(page.ToolbarItems);
        }

        /// <summary>
        /// A tab shows its title, or its icon's name when it has none, and both when an earlier tab
        /// has the same title.
        /// </summary>
        private static string TabName(MultiPage<Page> tabs, Page tab)
        {
            var icon = ImageName(tab.IconImageSource);
            if (string.IsNullOrEmpty(tab.Title) || icon == null)
            {
                return string.IsNullOrEmpty(tab.Title) ? icon : tab.Title;
            }
            return tabs.Children.TakeWhile(c => c != tab).Any(c => c.Title == tab.Title) ? tab.Title + " (" + icon + ")" : tab.Title;
        }

        private static string Describe()
        {
            var text = new StringBuilder();
            var page = TopPage();
            var activity = ActivityStack.Top;
            if (activity == null)
            {
                text.AppendLine("(the app has ended)");
            }
            else if (!(activity is FormsAppCompatActivity))
            {
                text.AppendLine("== " + (string.IsNullOrEmpty(activity.Title) ? activity.GetType().Name : activity.Title) + " ==");
                foreach (var item in ActivityStack.MenuItems)
                {
                    text.AppendLine("[" + item + "]");
                }
                foreach (var shown in Texts(activity.ContentView))
                {
                    text.AppendLine(shown);
                }
            }
            else if (page == null)
            {
                text.AppendLine("(no page)");
            }
            else
            {
                text.AppendLine("== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + " ==");
                var tabs = Tabs(page);
                if (tabs != null)
                {
                    text.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? "*" + TabName(tabs, c) + "*" : TabName(tabs, c))));
                }
                if (page.IsBusy || tabs?.IsBusy == true)
                {
                    text.AppendLine("(busy)");
                }
                foreach (var item in ToolbarItems(page))
                {
                    text.AppendLine("[" + (item.Text ?? ImageName(item.IconImageSource)) + "]" + Disabled(item));
                }
                foreach (var (target, shown) in Visible(page))
                {
                    text.AppendLine(shown);
                }
            }
            foreach (var dialog in Dialog.Showing)
            {
                text.AppendLine(dialog.ToString());
            }
            return text.ToString();
        }

        /// <summary>
        /// The texts of an Android view and its children; an item of an adapter view (a grid of
        /// thumbnails) that shows a picture, its number, and whether it is faded.
        /// </summary>
        private static IEnumerable<string> Texts(Android.Views.View view)
        {
            if (view is Android.Widget.TextView textView && !string.IsNullOrEmpty(textView.Text))
            {
                yield return textView.Text;
            }
            if (view is Android.Views.ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    if (group is Android.Widget.AdapterView && group.GetChildAt(i) is Android.Widget.ImageView picture)
                    {
                        yield return "[" + (i + 1) + "]" + (picture.Alpha < 1 ? " (faded)" : "");
                    }
                    foreach (var text in Texts(group.GetChildAt(i)))
                    {
                        yield return text;
                    }
                }
            }
        }

        /// <summary>
        /// An Android view and the views in it.
        /// </summary>
        private static IEnumerable<Android.Views.View> Descendants(Android.Views.View view)
        {
            var group = view as Android.Views.ViewGroup;
            return Enumerable.Range(0, group?.ChildCount ?? 0).SelectMany(i => Descendants(group.GetChildAt(i))).Prepend(view);
        }

        /// <summary>
        /// An image shows the name of its file, or "image" when it is made from data (a photo).
        /// </summary>
        private static string ImageName(ImageSource source)
        {
            return source is FileImageSource file ? Path.GetFileNameWithoutExtension(file.File) : source is StreamImageSource ? "image" : null;
        }

        /// <summary>
        /// What the page shows, with what a command reaches through it: its visible elements that show
        /// something, the rows of its lists (Row), the rows of its foldable lists (FoldedRow).
        /// </summary>
        private static IEnumerable<(object, string)> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            var shown = Shown(element);
            if (shown != null)
            {
                yield return (element, shown);
            }
            switch (element)
            {
                case ListView list:
                    foreach (var row in Rows(list))
                    {
                        yield return (row, (row.Index < 0 ? "  " : "  - ") + RowText(row));
                    }
                    yield break;
                case FoldableListView foldable:
                    foreach (var found in FoldedRows(foldable))
                    {
                        yield return found;
                    }
                    yield break;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        if (!string.IsNullOrEmpty(section.Title))
                        {
                            yield return (section, "-- " + section.Title + " --");
                        }
                        foreach (var found in section.SelectMany(Visible))
                        {
                            yield return found;
                        }
                    }
                    yield break;
                case Cell switchCell when SwitchOf(switchCell) != null:
                    yield break;
                case ViewCell viewCell when viewCell.View != null:
                    foreach (var found in Visible(viewCell.View))
                    {
                        yield return found;
                    }
                    yield break;
                case TalriZa.Controls.PdfView pdf when pdf.Editables != null:
                    foreach (var editable in pdf.Editables.Cast<TalriZa.Model.Editable>().Where(e => e.PageIndex == pdf.SelectedPage - 1).ToList())
                    {
                        yield return (new Field(pdf, editable), "[" + editable.Name + "]: " + ((editable as TalriZa.Model.EditableValue)?.Value
                            ?? editable.GetType().GetProperty("Checked")?.GetValue(editable)));
                    }
                    yield break;
                case Xamarin.Forms.GoogleMaps.Map map:
                    foreach (var pin in map.Pins.ToList())
                    {
                        yield return (pin, "[pin " + pin.Label + "]");
                    }
                    yield break;
                case CarouselView carousel when carousel.ItemTemplate != null && carousel.ItemsSource != null:
                    var items = carousel.ItemsSource.Cast<object>().ToList();
                    if (carousel.Position >= 0 && carousel.Position < items.Count)
                    {
                        yield return (carousel, "(" + (carousel.Position + 1) + " of " + items.Count + ")");
                        foreach (var found in Visible(CarouselItem(carousel, items[carousel.Position])))
                        {
                            yield return found;
                        }
                    }
                    yield break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                foreach (var found in Visible(child))
                {
                    yield return found;
                }
            }
        }

        private static string Shown(Element element)
        {
            switch (element)
            {
                case Button button:
                    return "[" + button.Text + "]" + (button.Parent is SegmentedButtonGroup group && group.Children.IndexOf(button) == group.SelectedIndex ? " (selected)" : "") + Disabled(button);
                case FloatingLabelEntryEx choice when choice.ItemsSource != null:
                    // Its choices, the first ones and the last of a long list.
                    var choices = choice.ItemsSource.Cast<object>().ToList();
                    var some = choices.Count > 10 ? choices.Take(6).Append("... " + (choices.Count - 7) + " more").Append(choices.Last()) : choices;
                    return (choice.Placeholder ?? "entry") + ": " + choice.Text + " (" + string.Join(" | ", some) + ")" + Invalid(choice);
                case Entry entry:
                    return (entry.Placeholder ?? "entry") + ": " + entry.Text + Invalid(entry);
                case Editor editor:
                    return (string.IsNullOrEmpty(editor.Placeholder) ? "editor" : editor.Placeholder) + ": " + editor.Text;
                case Label label when !string.IsNullOrEmpty(label.Text):
                    return IsTappable(label) ? "[" + label.Text + "]" : label.Text;
                case Cell switchCell when SwitchOf(switchCell) is PropertyInfo on:
                    return "[" + switchCell.GetType().GetProperty("Text")?.GetValue(switchCell) + "]: " + ((bool)on.GetValue(switchCell) ? "on" : "off");
                case CheckCell checkCell:
                    return "[" + checkCell.Text + "]" + (checkCell.Checked ? " (checked)" : "");
                case Xamarin.Forms.Switch toggle:
                    return "[switch]: " + (toggle.IsToggled ? "on" : "off");
                case TextCell textCell:
                    return "[" + textCell.Text + "]" + (string.IsNullOrEmpty(textCell.Detail) ? "" : " " + textCell.Detail);
                case MycoCheckImage check when check.IsCheckable && check.IsSelected:
                    return "(selected)";
                case ActivityIndicator indicator when indicator.IsRunning:
                    return "(busy)";
                case MycoIndicatorView indicators when indicators.ItemsSource?.Cast<object>().Any() == true:
                    // The texts it draws over its picture, one place each.
                    return "(" + string.Join(" | ", indicators.ItemsSource.Cast<object>().Where(i => BoundValue(indicators.ItemVisibleBinding, i) as bool? != false)
                        .Select(i => BoundValue(indicators.ItemTextBinding, i)).Select(t => t is IEnumerable texts && !(t is string) ? string.Join(" ", texts.Cast<object>()) : t)) + ")";
                case MycoRadialProgress progress:
                    return "(progress " + progress.Progress.ToString("0.##") + (progress.SuffixText ?? "") + ")";
                case OxyPlot.Xamarin.Forms.PlotView plot when plot.Model != null:
                    return "(chart" + (string.IsNullOrEmpty(plot.Model.Title) ? "" : " " + plot.Model.Title) + ": "
                        + string.Join(", ", plot.Model.Series.Select(series => (string.IsNullOrEmpty(series.Title) ? series.GetType().Name : series.Title) + " " + PointCount(series))) + ")";
                case WebView web:
                    return WebText(web.Source);
                case View view when (Command(view) != null || HasMenu(view) || view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.Command != null))
                    && (ImageText(view) ?? ImageName(view)) != null:
                    // An action button's badge shows its text.
                    var badge = (view as ActionButton)?.IndicatorText;
                    return "[" + (ImageText(view) ?? ImageName(view)) + "]" + (string.IsNullOrEmpty(badge) ? "" : " (" + badge + ")") + Disabled(view);
                default:
                    return null;
            }
        }

        /// <summary>
        /// How a button, toolbar item or tappable view that takes no tap shows.
        /// </summary>
        private static string Disabled(object element)
        {
            return (element as VisualElement)?.IsEnabled == false || (element as MenuItem)?.IsEnabled == false ? " (disabled)" : "";
        }

        /// <summary>
        /// How an entry marked invalid shows.
        /// </summary>
        private static string Invalid(Entry entry)
        {
            return (entry as FloatingLabelEntry)?.IsInvalid == true ? " (invalid)" : "";
        }

        /// <summary>
        /// The text a web view shows of its page: the HTML's text, a line per block.
        /// </summary>
        private static string WebText(WebViewSource source)
        {
            switch (source)
            {
                case HtmlWebViewSource html when html.Html != null:
                    var text = Regex.Replace(html.Html, @"<(head|script|style)[\s\S]*?</\1>", "", RegexOptions.IgnoreCase);
                    text = Regex.Replace(text, @"<(br|p|div|li|tr|h\d)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
                    text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
                    return string.Join(System.Environment.NewLine, text.Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0));
                case UrlWebViewSource url:
                    return "(web page " + url.Url + ")";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The view a carousel shows for an item, made once from its template, as its renderer makes it.
        /// </summary>
        private static View CarouselItem(CarouselView carousel, object item)
        {
            return _carouselItems.GetValue(item, i =>
            {
                var template = carousel.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(i, carousel) : carousel.ItemTemplate;
                var view = (View)template.CreateContent();
                view.BindingContext = i;
                view.Parent = carousel;
                return view;
            });
        }

        /// <summary>
        /// The rows of a list as its renderer shows them: the cells the list makes from its templates,
        /// bound to its items; for a grouped list each group's header cell, then the group's cells.
        /// </summary>
        private static IEnumerable<Row> Rows(ListView list)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                return Enumerable.Range(0, cells.Count).Select(i => new Row(list, cells[i], -1, i));
            }
            return Enumerable.Range(0, cells.Count).SelectMany(g =>
            {
                var group = cells.GetGroup(g);
                return Enumerable.Range(0, group.Count).Select(i => new Row(list, group[i], g, i)).Prepend(new Row(list, group.HeaderContent, g, -1));
            });
        }

        /// <summary>
        /// A row shows the texts of its cell; a row whose cell shows none, its item's first text
        /// property.
        /// </summary>
        private static string RowText(Row row)
        {
            var texts = Visible(row.Cell).Select(found => found.Item2).ToList();
            if (texts.Count > 0)
            {
                return Joined(texts);
            }
            var item = row.Cell.BindingContext;
            foreach (var name in new[] { "Text", "Name", "Header", "Description", "Title" })
            {
                var property = item?.GetType().GetProperty(name);
                if (property?.GetValue(item) is string value && value.Length > 0)
                {
                    return value;
                }
            }
            return item?.ToString() ?? "";
        }

        /// <summary>
        /// The texts of a row on one line, a button's without its brackets.
        /// </summary>
        private static string Joined(IEnumerable<string> texts)
        {
            return string.Join(" ", texts.Select(t => t.StartsWith("[") && t.EndsWith("]") ? t.Substring(1, t.Length - 2) : t));
        }

        /// <summary>
        /// The rows of a foldable list as its Android renderer lays them out: each group's header
        /// and, under an unfolded one, the group's cells.
        /// </summary>
        private static IEnumerable<(object, string)> FoldedRows(FoldableListView list)
        {
            if (!(Xamarin.Forms.Platform.Android.Platform.GetRenderer(list) is FoldableListViewRenderer renderer) || renderer.Control == null)
            {
                yield break;
            }
            for (var i = 0; i < renderer.Control.ChildCount; i++)
            {
                var child = renderer.Control.GetChildAt(i);
                if (child is FoldableListViewCellContainer container)
                {
                    var row = new FoldedRow(container, container.ViewCell);
                    yield return (row, "  - " + Joined(Visible(container.ViewCell).Select(f => f.Item2)));
                }
                else if (child.FindViewById(Galtadex.Mobile.Droid.Resource.Id.header_title) is Android.Widget.TextView title)
                {
                    yield return (new FoldedRow(title, null), "  " + title.Text);
                }
            }
        }

        private static string ImageName(View view)
        {
            return ImageName(view.GetType().GetProperty("Source")?.GetValue(view) as ImageSource);
        }

        /// <summary>
        /// The text an image button shows beside its image, or null.
        /// </summary>
        private static string ImageText(View view)
        {
            return view is MycoImageButton button && !string.IsNullOrEmpty(button.Text) ? button.Text : null;
        }

        /// <summary>
        /// The value a binding of a view's item template (a path of one property, or the item) takes
        /// from the item.
        /// </summary>
        private static object BoundValue(BindingBase binding, object item)
        {
            var path = (binding as Binding)?.Path;
            return string.IsNullOrEmpty(path) || path == "." ? item : item?.GetType().GetProperty(path)?.GetValue(item);
        }

        /// <summary>
        /// The On property of a switch cell (a SwitchCell, or a view cell of a text and a switch), or null.
        /// </summary>
        private static PropertyInfo SwitchOf(Cell cell)
        {
            var on = cell.GetType().GetProperty("On");
            return on?.PropertyType == typeof(bool) ? on : null;
        }

        private static void Toggle(Cell cell)
        {
            var on = SwitchOf(cell);
            on.SetValue(cell, !(bool)on.GetValue(cell));
        }

        /// <summary>
        /// Whether the view offers a menu when tapped (a popup button, an action button with menu items).
        /// </summary>
        private static bool HasMenu(View view)
        {
            return view is MycoPopupButton || (view is ActionButton action && action.MenuItems.Count > 0);
        }

        /// <summary>
        /// The number of points (or bars) a chart's series draws.
        /// </summary>
        private static int PointCount(OxyPlot.Series.Series series)
        {
            var points = series.GetType().GetProperty("Points")?.GetValue(series) as ICollection;
            var items = series.GetType().GetProperty("Items")?.GetValue(series) as ICollection;
            return points?.Count > 0 ? points.Count : items?.Count ?? (series is OxyPlot.Series.ItemsSeries source ? source.ItemsSource?.Cast<object>().Count() ?? 0 : 0);
        }

        private static ICommand Command(Element element)
        {
            return element.GetType().GetProperty("Command")?.GetValue(element) as ICommand;
        }

        private static bool IsTappable(View view)
        {
            return view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || Command(view) != null;
        }

        /// <summary>
        /// Whether what is found acts on a tap of its own (a button, a tappable view, a cell, a row),
        /// rather than a plain text, whose tap goes to what it lies in.
        /// </summary>
        private static bool ActsOnTap(object target)
        {
            return target is Row || target is FoldedRow || target is Field || target is Cell || target is Button || target is Xamarin.Forms.Switch || target is Xamarin.Forms.GoogleMaps.Pin
                || (target is View view && IsTappable(view));
        }

        private static bool Matches(string shown, string text)
        {
            // A cell with a detail shows "[Text] Detail", a switch "[Text]: on", and is tapped by its text.
            shown = shown?.Trim();
            return shown != null && (string.Equals(shown.Trim('[', ']', ' ', '-', '+'), text, StringComparison.CurrentCultureIgnoreCase)
                || shown.StartsWith("[" + text + "]", StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// What a row shows TEXT with: the whole row, or one of its texts.
        /// </summary>
        private static bool RowMatches(object target, string shown, string text)
        {
            return Matches(shown ?? (target is Row whole ? "  - " + RowText(whole) : null), text) || (target is Row row && Visible(row.Cell).Any(found => Matches(found.Item2, text)))
                || (target is FoldedRow folded && folded.Cell != null && Visible(folded.Cell).Any(found => Matches(found.Item2, text)));
        }

        /// <summary>
        /// What on the page shows TEXT: a tappable thing before a plain text of the same words.
        /// </summary>
        private static object Find(Page page, string text)
        {
            var found = Visible(page).Where(f => RowMatches(f.Item1, f.Item2, text)).ToList();
            return (found.FirstOrDefault(f => ActsOnTap(f.Item1)).Item1) ?? found.FirstOrDefault().Item1;
        }

        /// <summary>
        /// Where in a row's cell a finger showing TEXT lands: the tappable view that shows it, else the
        /// view that shows it, else (for the row's whole text) its first text.
        /// </summary>
        private static object InCell(Element cell, string text)
        {
            var parts = Visible(cell).ToList();
            var found = parts.Where(f => Matches(f.Item2, text)).ToList();
            return (found.FirstOrDefault(f => ActsOnTap(f.Item1)).Item1) ?? found.FirstOrDefault().Item1 ?? parts.FirstOrDefault().Item1;
        }

        private static bool Tap(string text)
        {
            var dialog = Dialog.Showing.LastOrDefault();
            if (dialog != null)
            {
                // An open dialog holds the screen: a tap reaches only its choices.
                var choice = dialog.Choices.FirstOrDefault(c => string.Equals(c, text, StringComparison.CurrentCultureIgnoreCase));
                return choice != null && dialog.Choose(choice);
            }

            var activity = ActivityStack.Top;
            if (activity != null && !(activity is FormsAppCompatActivity))
            {
                // A menu item, or the item of that number in a grid (a thumbnail).
                var grid = Descendants(activity.ContentView).OfType<Android.Widget.AdapterView>().FirstOrDefault();
                return ActivityStack.SelectMenuItem(text) || (int.TryParse(text, out var number) && grid?.GetChildAt(number - 1) is Android.Views.View item
                    && grid.PerformItemClick(item, number - 1, number - 1));
            }
            var page = TopPage();
            if (page == null)
            {
                return false;
            }
            var toolbarItem = ToolbarItems(page).FirstOrDefault(i => Matches(i.Text ?? ImageName(i.IconImageSource), text));
            if (toolbarItem != null)
            {
                // A disabled item takes no tap.
                var enabled = toolbarItem.IsEnabled;
                if (enabled)
                {
                    ((IMenuItemController)toolbarItem).Activate();
                }
                return enabled;
            }
            var tabs = Tabs(page);
            var tab = tabs?.Children.FirstOrDefault(c => string.Equals(TabName(tabs, c), text, StringComparison.CurrentCultureIgnoreCase))
                ?? tabs?.Children.FirstOrDefault(c => string.Equals(c.Title, text, StringComparison.CurrentCultureIgnoreCase));
            if (tab != null)
            {
                tabs.CurrentPage = tab;
                return true;
            }
            var (target, part) = FindPart(page, text);
            return target != null && TapOn(target, part);
        }

        /// <summary>
        /// What "ROW / PART" names: the row that shows ROW, and PART in it (an item of a repeated
        /// layout, where it shows PART); else what shows TEXT.
        /// </summary>
        private static (object, string) FindPart(Page page, string text)
        {
            var slash = text.IndexOf(" / ", StringComparison.Ordinal);
            if (slash < 0)
            {
                return (Find(page, text), text);
            }
            var row = FindRow(page, text.Substring(0, slash));
            var part = text.Substring(slash + 3);
            return (row is View tile ? InCell(tile, part) : row, part);
        }

        /// <summary>
        /// The row that shows ROW (or has it typed in an entry), or else the row of that number (from
        /// 1): a row of a list or of a foldable list, or an item of a repeated layout (a gauge's tile,
        /// a label's row).
        /// </summary>
        private static object FindRow(Page page, string text)
        {
            var rows = Visible(page).Select(f => f.Item1 is Element element ? Tile(element) : f.Item1)
                .Where(t => t is Row || t is FoldedRow || t is View).Distinct().ToList();
            return rows.FirstOrDefault(t => RowMatches(t, null, text) || (InRow(t) is Element inRow
                    && Visible(inRow).Any(f => Matches(f.Item2, text) || string.Equals((f.Item1 as InputView)?.Text, text, StringComparison.CurrentCultureIgnoreCase))))
                ?? (int.TryParse(text, out var number) ? rows.Where(t => InRow(t) != null && (t as Row)?.Index != -1).ElementAtOrDefault(number - 1) : null);
        }

        /// <summary>
        /// What a row holds: its cell, or the repeated item itself.
        /// </summary>
        private static Element InRow(object row)
        {
            return row is Row inList ? inList.Cell : row is FoldedRow folded ? folded.Cell : row as Element;
        }

        /// <summary>
        /// The item of a repeated layout that the element is in, or null.
        /// </summary>
        private static View Tile(Element element)
        {
            while (element != null && !(element.Parent is RepeaterView))
            {
                element = element.Parent;
            }
            return element as View;
        }

        private static bool TapOn(object target, string text)
        {
            switch (target)
            {
                case Button button when !button.IsEnabled:
                    return false;
                case Button button:
                    ((IButtonController)button).SendClicked();
                    return true;
                case Row row:
                    if (row.Index >= 0 && InCell(row.Cell, text) is object part && !(part is Cell) && TapOn(part, text))
                    {
                        return true;
                    }
                    if (SwitchOf(row.Cell) != null)
                    {
                        Toggle(row.Cell);
                    }
                    else if (row.Index >= 0 && row.Group >= 0)
                    {
                        row.List.NotifyRowTapped(row.Group, row.Index, row.Cell);
                    }
                    else if (row.Index >= 0)
                    {
                        row.List.NotifyRowTapped(row.Index, row.Cell);
                    }
                    return row.Index >= 0;
                case FoldedRow folded:
                    // The row's switch, or the view in it that shows TEXT, takes the tap as it does
                    // anywhere; else the row itself is clicked.
                    var inRow = folded.Cell == null ? null : InCell(folded.Cell, text);
                    return ((inRow is View || (inRow is Cell switchInRow && SwitchOf(switchInRow) != null)) && TapOn(inRow, text)) || folded.View.PerformClick();
                case Cell switchCell when SwitchOf(switchCell) != null:
                    Toggle(switchCell);
                    return true;
                case Xamarin.Forms.GoogleMaps.Pin pin:
                    pin.SendClicked();
                    return true;
                case Field field:
                    // As its renderer does on a tap in the field's area.
                    _ = field.View.EditableTapped(field.Editable);
                    return true;
                case Xamarin.Forms.Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return true;
                case Cell cell when cell.Parent is TableView table:
                    // The table's model takes the tap of its row, as its renderer reports it.
                    var section = table.Root.First(s => s.Contains(cell));
                    ((ITableViewController)table).Model.RowSelected(table.Root.IndexOf(section), section.IndexOf(cell));
                    return true;
                case View tapped:
                    return TapView(tapped);
                default:
                    return false;
            }
        }

        /// <summary>
        /// A tap lands on the view, or on a visible tappable view laid over it (or over what it is
        /// in) in the same grid cell (a button without text over a label), or else on the nearest
        /// tappable view it is in.
        /// </summary>
        private static bool TapView(View view)
        {
            return Press(view, TapOne);
        }

        /// <summary>
        /// A finger on the view: the first that takes it (one gives true) of the view, the visible
        /// views laid over it in the same grid cell, then the same for what it is in.
        /// </summary>
        private static bool Press(View view, Func<View, bool> one)
        {
            for (Element element = view; element is View current; element = element.Parent)
            {
                var over = current.Parent is Grid grid
                    ? grid.Children.Where(c => c != current && c.IsVisible && Grid.GetRow(c) <= Grid.GetRow(current) && Grid.GetRow(c) + Grid.GetRowSpan(c) > Grid.GetRow(current)
                        && Grid.GetColumn(c) <= Grid.GetColumn(current) && Grid.GetColumn(c) + Grid.GetColumnSpan(c) > Grid.GetColumn(current))
                    : Enumerable.Empty<View>();
                if (one(current) || over.ToList().Any(one))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool TapOne(View current)
        {
            var gesture = current.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (gesture != null)
            {
                gesture.SendTapped(current);
                return true;
            }
            var command = Command(current);
            if (command != null)
            {
                var parameter = current.GetType().GetProperty("CommandParameter")?.GetValue(current);
                if (command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A long press on what shows TEXT: the long-press command of the view, or of the nearest view
        /// it is in (in a row, where the row shows TEXT), as its renderer runs it.
        /// </summary>
        private static bool Hold(string text)
        {
            var page = TopPage();
            var (target, part) = page == null ? (null, text) : FindPart(page, text);
            target = target is Row row ? InCell(row.Cell, part) : target is FoldedRow folded && folded.Cell != null ? InCell(folded.Cell, part) : target;
            return target is View view && Press(view, HoldOne);
        }

        private static bool HoldOne(View view)
        {
            if (!(view.GetType().GetProperty("LongPressCommand")?.GetValue(view) is ICommand command))
            {
                return false;
            }
            var parameter = view.GetType().GetProperty("LongPressCommandParameter")?.GetValue(view);
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
            return true;
        }

        /// <summary>
        /// A swipe over the page's carousel or swiping paging view: "left" shows its next item,
        /// "right" its previous one.
        /// </summary>
        private static bool Swipe(string direction)
        {
            var page = TopPage();
            var step = direction == "left" ? 1 : direction == "right" ? -1 : 0;
            var activity = ActivityStack.Top;
            if (activity == null)
            {
                return false;
            }
            if (!(activity is FormsAppCompatActivity))
            {
                // The activity's pager (the PDF viewer's pages).
                var pager = Descendants(activity.ContentView).OfType<Android.Support.V4.View.ViewPager>().FirstOrDefault();
                var item = (pager?.CurrentItem ?? 0) + step;
                if (pager == null || step == 0 || item < 0 || item >= pager.Adapter.Count)
                {
                    return false;
                }
                pager.CurrentItem = item;
                return true;
            }
            var carousel = page == null ? null : Visible(page).Select(f => f.Item1).OfType<CarouselView>().FirstOrDefault();
            if (carousel != null)
            {
                var position = carousel.Position + step;
                if (step == 0 || position < 0 || position >= carousel.ItemsSource.Cast<object>().Count())
                {
                    return false;
                }
                carousel.Position = position;
                return true;
            }
            var paging = page == null ? null : Swiping(page);
            var index = (paging?.SelectedIndex ?? 0) + step;
            if (paging == null || step == 0 || index < 0 || index >= paging.Children.Count)
            {
                return false;
            }
            paging.SelectedIndex = index;
            return true;
        }

        /// <summary>
        /// The first visible paging view that a swipe turns.
        /// </summary>
        private static MycoPagingView Swiping(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return null;
            }
            if (element is MycoPagingView paging && paging.AllowSwipe)
            {
                return paging;
            }
            return ((IElementController)element).LogicalChildren.Select(Swiping).FirstOrDefault(p => p != null);
        }

        private static bool Enter(string rest)
        {
            if (Dialog.Showing.LastOrDefault() is Dialog dialog)
            {
                // An open dialog holds the screen: only a prompt takes the text.
                if (dialog is PopupDialog prompt)
                {
                    prompt.Input = rest;
                }
                return dialog is PopupDialog;
            }
            var page = TopPage();
            if (page == null)
            {
                return false;
            }
            // "ROW / NAME VALUE": in the row that ROW names.
            var slash = rest.IndexOf(" / ", StringComparison.Ordinal);
            var row = slash < 0 ? null : FindRow(page, rest.Substring(0, slash));
            rest = row == null ? rest : rest.Substring(slash + 3);
            // The entry named by the longest placeholder or text that the line starts with; a
            // placeholder before a text of the same length.
            var named = Visible(InRow(row) ?? page).Select(f => f.Item1).OfType<InputView>()
                .SelectMany(input => new[] { (input, name: string.IsNullOrEmpty(input.Placeholder) ? (input is Editor ? "editor" : "entry") : input.Placeholder, order: 0), (input, name: input.Text, order: 1) })
                .Where(c => !string.IsNullOrEmpty(c.name) && (rest + " ").StartsWith(c.name + " ", StringComparison.CurrentCultureIgnoreCase))
                .OrderByDescending(c => c.name.Length).ThenBy(c => c.order).FirstOrDefault();
            if (named.input == null)
            {
                return false;
            }
            // "enter NAME" alone empties it.
            named.input.Text = rest.Length > named.name.Length ? rest.Substring(named.name.Length + 1) : "";
            return true;
        }
    }
}
