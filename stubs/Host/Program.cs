// Stand-in for the Android host's start of the app: the launcher starts the app's launcher activity
// (SplashScreen), which starts MainActivity, which loads the App, all through the Android stand-in.
// After each step the screen is printed as text: the page on top (its title, labels, entries, buttons,
// toolbar items, cells and list rows) and any open dialog; when another activity is on top (the PDF
// viewer, or a device app such as the camera), its title, its menu items (by title or icon name) and
// its texts. Commands come from standard input, one a line: "tap TEXT" (a dialog choice, a menu item
// of the activity on top, or a button, cell, toolbar item or row showing TEXT; an image button shows
// its image's name), "enter TEXT VALUE" (the entry with that placeholder or text, or the open prompt),
// "back" and "quit". When a device app asks (it prints its request), the next line answers it:
// "pick PATH" (the file the camera, the gallery or the file picker gives back), "scan TEXT" (what the
// barcode scanner read), "redirect URL" (where the browser goes next, such as the app's sign-in
// redirect com.galtadex.talriza:/oauth?code=...&state=...), "code TEXT" (the code the Google Drive
// sign-in gets back), or "cancel" (or "back"). The run ends at "quit" or at the end of the input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Host
{
    public static class Program
    {
        private static readonly object _requestLock = new object();
        private static TaskCompletionSource<string> _request;
        private static string _requestVerb;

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
            var screen = await Settle("");

            string line;
            while ((line = Console.ReadLine()) != null)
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
                var done = await OnMainThread(() => Run(line));
                if (!done)
                {
                    Console.WriteLine("(nothing to " + line + ")");
                }
                screen = await Settle(screen);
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
                    if (!Answer(null, null))
                    {
                        ActivityStack.Back();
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
                case "enter":
                    return Enter(rest);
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

        private static Task<T> OnMainThread<T>(Func<T> action)
        {
            var done = new TaskCompletionSource<T>();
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
        /// Waits until the screen has stopped changing (at most ten seconds), then prints it when it
        /// differs from what was printed last.
        /// </summary>
        private static async Task<string> Settle(string last)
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
            if (text != last)
            {
                Console.Write(text);
            }
            return text;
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

        private static string Describe()
        {
            var text = new StringBuilder();
            var page = TopPage();
            var activity = ActivityStack.Top;
            if (activity != null && !(activity is FormsAppCompatActivity))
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
                var tabs = page.Parent as MultiPage<Page> ?? (page.Parent as NavigationPage)?.Parent as MultiPage<Page>;
                if (tabs != null)
                {
                    text.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select(c => c.Title)));
                }
                foreach (var item in page.ToolbarItems)
                {
                    text.AppendLine("[" + (item.Text ?? ImageName(item.IconImageSource)) + "]");
                }
                foreach (var (element, shown) in Visible(page))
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
        /// The texts of an Android view and its children.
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
                    foreach (var text in Texts(group.GetChildAt(i)))
                    {
                        yield return text;
                    }
                }
            }
        }

        private static string ImageName(ImageSource source)
        {
            return source is FileImageSource file ? Path.GetFileNameWithoutExtension(file.File) : null;
        }

        /// <summary>
        /// The visible elements of the page that show something, with what they show.
        /// </summary>
        private static IEnumerable<(Element, string)> Visible(Element element)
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
            if (element is ListView list && list.ItemsSource != null)
            {
                foreach (var item in list.ItemsSource)
                {
                    foreach (var group in item is IEnumerable rows && !(item is string) ? rows.Cast<object>().Prepend(item) : new[] { item })
                    {
                        yield return (list, "  - " + RowText(list, group));
                    }
                }
                yield break;
            }
            if (element is TableView table)
            {
                foreach (var section in table.Root)
                {
                    foreach (var cell in section)
                    {
                        var cellText = Shown(cell);
                        if (cellText != null)
                        {
                            yield return (cell, cellText);
                        }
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
                    return "[" + button.Text + "]";
                case Entry entry:
                    return (entry.Placeholder ?? "entry") + ": " + entry.Text;
                case Editor editor:
                    return "editor: " + editor.Text;
                case Label label when !string.IsNullOrEmpty(label.Text):
                    return IsTappable(label) ? "[" + label.Text + "]" : label.Text;
                case SwitchCell switchCell:
                    return switchCell.Text + ": " + (switchCell.On ? "on" : "off");
                case TextCell textCell:
                    return "[" + textCell.Text + "]" + (string.IsNullOrEmpty(textCell.Detail) ? "" : " " + textCell.Detail);
                case View view when Command(view) != null && ImageName(view) != null:
                    return "[" + ImageName(view) + "]";
                default:
                    return null;
            }
        }

        /// <summary>
        /// A row shows the texts of the cell that the list's template makes for it; a group, or a row
        /// whose cell shows none, its first text property.
        /// </summary>
        private static string RowText(ListView list, object item)
        {
            var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
            if (!(item is IEnumerable) && template?.CreateContent() is ViewCell cell)
            {
                cell.BindingContext = item;
                var texts = Visible(cell.View).Select(found => found.Item2.Trim('[', ']')).ToList();
                if (texts.Count > 0)
                {
                    return string.Join(" ", texts);
                }
            }
            foreach (var name in new[] { "Text", "Name", "Header", "Description", "Title" })
            {
                var property = item.GetType().GetProperty(name);
                if (property?.GetValue(item) is string value && value.Length > 0)
                {
                    return value;
                }
            }
            return item.ToString();
        }

        private static string ImageName(View view)
        {
            return ImageName(view.GetType().GetProperty("Source")?.GetValue(view) as ImageSource);
        }

        private static ICommand Command(Element element)
        {
            return element.GetType().GetProperty("Command")?.GetValue(element) as ICommand;
        }

        private static bool IsTappable(View view)
        {
            return view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || Command(view) != null;
        }

        private static bool Matches(string shown, string text)
        {
            // A cell with a detail shows "[Text] Detail" and is tapped by its text.
            return shown != null && (string.Equals(shown.Trim('[', ']', ' ', '-'), text, StringComparison.CurrentCultureIgnoreCase)
                || shown.StartsWith("[" + text + "] ", StringComparison.CurrentCultureIgnoreCase));
        }

        private static bool Tap(string text)
        {
            var dialog = Dialog.Showing.LastOrDefault();
            if (dialog != null && dialog.Choices.Any(c => string.Equals(c, text, StringComparison.CurrentCultureIgnoreCase)))
            {
                return dialog.Choose(dialog.Choices.First(c => string.Equals(c, text, StringComparison.CurrentCultureIgnoreCase)));
            }

            var activity = ActivityStack.Top;
            if (activity != null && !(activity is FormsAppCompatActivity))
            {
                return ActivityStack.SelectMenuItem(text);
            }
            var page = TopPage();
            if (page == null)
            {
                return false;
            }
            var toolbarItem = page.ToolbarItems.FirstOrDefault(i => Matches(i.Text ?? ImageName(i.IconImageSource), text));
            if (toolbarItem != null)
            {
                ((IMenuItemController)toolbarItem).Activate();
                return true;
            }
            foreach (var (element, shown) in Visible(page).ToList())
            {
                if (!Matches(shown, text))
                {
                    continue;
                }
                switch (element)
                {
                    case Button button:
                        ((IButtonController)button).SendClicked();
                        return true;
                    case ListView list:
                        var item = list.ItemsSource.Cast<object>().SelectMany(i => i is IEnumerable rows && !(i is string) ? rows.Cast<object>().Prepend(i) : new[] { i })
                            .First(i => Matches(RowText(list, i), text));
                        list.SelectedItem = item;
                        return true;
                    case Cell cell:
                        var cellCommand = (cell as TextCell)?.Command;
                        if (cellCommand != null)
                        {
                            cellCommand.Execute((cell as TextCell).CommandParameter);
                        }
                        else if (cell is SwitchCell switchCell)
                        {
                            switchCell.On = !switchCell.On;
                        }
                        return true;
                    case View view:
                        return TapView(view);
                }
            }
            return false;
        }

        /// <summary>
        /// A tap lands on the view, or on a tappable view laid over it in the same grid cell (a
        /// button without text over a label), or else on the nearest tappable view it is in.
        /// </summary>
        private static bool TapView(View view)
        {
            for (Element element = view; element is View current; element = element.Parent)
            {
                var over = current == view && current.Parent is Grid grid
                    ? grid.Children.FirstOrDefault(c => c != current && Grid.GetRow(c) == Grid.GetRow(current) && Grid.GetColumn(c) <= Grid.GetColumn(current)
                        && Grid.GetColumn(c) + Grid.GetColumnSpan(c) > Grid.GetColumn(current) && (Command(c) != null || c.GestureRecognizers.Any()))
                    : null;
                if (over != null && TapOne(over))
                {
                    return true;
                }
                if (TapOne(current))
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

        private static bool Enter(string rest)
        {
            if (Dialog.Showing.LastOrDefault() is PopupDialog prompt)
            {
                prompt.Input = rest;
                return true;
            }
            var page = TopPage();
            if (page == null)
            {
                return false;
            }
            foreach (var (element, shown) in Visible(page).ToList())
            {
                if (element is InputView input)
                {
                    var label = element is Entry entry ? entry.Placeholder : null;
                    foreach (var name in new[] { label, input.Text }.Where(n => !string.IsNullOrEmpty(n)))
                    {
                        if (rest.StartsWith(name + " ", StringComparison.CurrentCultureIgnoreCase))
                        {
                            input.Text = rest.Substring(name.Length + 1);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
