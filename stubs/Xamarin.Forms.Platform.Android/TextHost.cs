// Part of the Xamarin.Forms.Platform.Android stand-in: the text host, which stands in for the
// renderer and the touch screen. Before each screen it lets the app settle, then prints the top
// page as text, numbering what can be touched, and reads one command a line:
//   tap n | type n <text> | pick n <index> | sign n | back | quit
// Alerts, action sheets and prompts print as "=== title ===" with numbered buttons, and the next
// line answers them (a button's number, or for a prompt the text; an empty line cancels).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using SignaturePad.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    sealed class TextHost
    {
        const string Usage = "? commands: tap n, type n <text>, pick n <index>, sign n, back, quit";

        readonly Application app;
        readonly UiThread ui;
        readonly Queue<object> dialogs = new Queue<object>();
        readonly List<VisualElement> numbered = new List<VisualElement>();

        public TextHost(Application app, UiThread ui)
        {
            this.app = app;
            this.ui = ui;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, args) => dialogs.Enqueue(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, args) => dialogs.Enqueue(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (_, args) => dialogs.Enqueue(args));
        }

        /// <summary>Runs until quit, the end of input, or back on the first page.</summary>
        public void Run()
        {
            while (true)
            {
                ui.RunUntilSettled(() =>
                {
                    ShowPages();
                    return dialogs.Count > 0;
                });
                if (dialogs.Count > 0)
                {
                    if (!Answer(dialogs.Peek()))
                        return;
                    dialogs.Dequeue();
                    continue;
                }
                ShowScreen();
                string line = ReadLine();
                if (line == null || line == "quit" || !Execute(line))
                    return;
            }
        }

        /// <summary>
        /// Marks the app's pages as shown, as a renderer does; only then does a page send the
        /// alerts and prompts it raises.
        /// </summary>
        void ShowPages()
        {
            app.MainPage.IsPlatformEnabled = true;
            if (app.MainPage is NavigationPage navigation)
                foreach (Page page in navigation.Navigation.NavigationStack)
                    page.IsPlatformEnabled = true;
        }

        static string ReadLine()
        {
            Console.Out.Flush();
            string line = Console.ReadLine()?.Trim();
            if (line != null && Console.IsInputRedirected)
                Console.WriteLine(line);
            return line;
        }

        // ---- dialogs ----

        bool Answer(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    int? button = Choose(alert.Title, alert.Message, new[] { alert.Accept, alert.Cancel });
                    if (button == null)
                        return false;
                    alert.SetResult(alert.Accept != null && button == 1);
                    return true;
                case ActionSheetArguments sheet:
                    var options = sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).Where(b => b != null).ToList();
                    int? option = Choose(sheet.Title, null, options);
                    if (option == null)
                        return false;
                    sheet.SetResult(options[option.Value - 1]);
                    return true;
                case PromptArguments prompt:
                    Console.WriteLine($"=== {prompt.Title} ===");
                    Console.WriteLine(prompt.Message);
                    Console.Write($"(type the text, or an empty line for {prompt.Cancel})\n> ");
                    string text = ReadLine();
                    if (text == null)
                        return false;
                    // An empty line gives null, as Cancel does; on Android, pressing the accept
                    // button with the field left empty gives an empty string.
                    prompt.SetResult(text.Length == 0 ? null : text);
                    return true;
            }
            return false;
        }

        /// <summary>The number of the chosen button, from 1; null at the end of input.</summary>
        static int? Choose(string title, string message, IEnumerable<string> buttons)
        {
            List<string> shown = buttons.Where(b => b != null).ToList();
            while (true)
            {
                Console.WriteLine($"=== {title} ===");
                if (!string.IsNullOrEmpty(message))
                    Console.WriteLine(message);
                for (int i = 0; i < shown.Count; i++)
                    Console.WriteLine($"[{i + 1}] {shown[i]}");
                Console.Write("> ");
                string line = ReadLine();
                if (line == null)
                    return null;
                if (int.TryParse(line, out int n) && n >= 1 && n <= shown.Count)
                    return n;
                Console.WriteLine($"? answer with a number from 1 to {shown.Count}");
            }
        }

        // ---- screens ----

        void ShowScreen()
        {
            numbered.Clear();
            Page page = app.MainPage is NavigationPage navigation ? navigation.CurrentPage : app.MainPage;
            View titleView = NavigationPage.GetTitleView(page);
            Console.WriteLine($"--- {(titleView != null ? string.Join(" ", Texts(titleView)) : page.Title)} ---");
            Show(page);
            Console.Write("> ");
        }

        void Show(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case RadioButton radio:
                    string content = radio.Content is View shown ? string.Join(" | ", Texts(shown)) : radio.Content?.ToString();
                    Number(radio, $"Radio {(radio.IsChecked ? "(x)" : "( )")} {content}");
                    return;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    Number(view, "Tap " + string.Join(" | ", Texts(view)));
                    return;
                case Label label:
                    if (!string.IsNullOrEmpty(label.Text))
                        Console.WriteLine(label.Text);
                    return;
                case Image image:
                    Console.WriteLine(Describe(image));
                    return;
                case Button button:
                    Number(button, "Button " + button.Text);
                    return;
                case Entry entry:
                    Number(entry, $"Entry {entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}");
                    return;
                case Editor editor:
                    Number(editor, $"Editor {editor.Placeholder}: {editor.Text}");
                    return;
                case Picker picker:
                    Number(picker, $"Picker {picker.Title}: {picker.SelectedItem}");
                    for (int i = 0; i < picker.Items.Count; i++)
                        Console.WriteLine($"    {i}: {picker.Items[i]}");
                    return;
                case Switch toggle:
                    Number(toggle, "Switch " + (toggle.IsToggled ? "on" : "off"));
                    return;
                case SignaturePadView pad:
                    Number(pad, $"Pad {pad.Strokes.Count()} strokes");
                    return;
                case WebView web:
                    foreach (string line in WebText(web))
                        Console.WriteLine(line);
                    return;
                // A row shows only when it is a ViewCell, and no command selects a row, so the
                // ItemTapped and ItemSelected events that a touch raises on Android never fire
                // here.
                case ListView list:
                    for (int i = 0; i < list.TemplatedItems.Count; i++)
                        if (list.TemplatedItems[i] is ViewCell cell)
                            Show(cell.View);
                    return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
                Show(child);
        }

        void Number(VisualElement element, string text)
        {
            numbered.Add(element);
            Console.WriteLine($"[{numbered.Count}] {text}{(Enabled(element) ? "" : " (disabled)")}");
        }

        /// <summary>A view is touchable only while it and every view around it are enabled.</summary>
        static bool Enabled(Element element) => element == null || ((element as VisualElement)?.IsEnabled ?? true) && Enabled(element.Parent);

        static IEnumerable<string> Texts(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return Enumerable.Empty<string>();
            return element switch
            {
                Label label => string.IsNullOrEmpty(label.Text) ? Enumerable.Empty<string>() : new[] { label.Text },
                Image image => new[] { Describe(image) },
                _ => ((IElementController)element).LogicalChildren.SelectMany(Texts),
            };
        }

        static string Describe(Image image) => "image " + image.Source switch
        {
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri.ToString(),
            null => "(none)",
            _ => "(stream)",
        };

        static IEnumerable<string> WebText(WebView web)
        {
            switch (web.Source)
            {
                case UrlWebViewSource url:
                    return new[] { "web " + url.Url };
                case HtmlWebViewSource html when html.Html != null:
                    string text = Regex.Replace(html.Html, @"<(br|/p|/h\d|/li|/div|/tr)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
                    text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty));
                    return text.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0);
                default:
                    return Enumerable.Empty<string>();
            }
        }

        // ---- commands ----

        /// <summary>False when the app closes: back on its first page.</summary>
        bool Execute(string line)
        {
            string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 1 && words[0] == "back")
                return app.MainPage.SendBackButtonPressed();
            VisualElement target = words.Length >= 2 && int.TryParse(words[1], out int n) && n >= 1 && n <= numbered.Count ? numbered[n - 1] : null;
            if (target == null)
            {
                Console.WriteLine(Usage);
                return true;
            }
            if (!Enabled(target))
            {
                Console.WriteLine($"? [{words[1]}] is disabled");
                return true;
            }
            switch (words[0], target)
            {
                case ("tap", RadioButton radio):
                    radio.IsChecked = true;
                    break;
                // Every tap recognizer on the view fires at once, whatever its
                // NumberOfTapsRequired; on a device a recognizer that asks for two taps ignores a
                // single one.
                case ("tap", View view) when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    break;
                case ("tap", Button button):
                    button.SendClicked();
                    break;
                case ("tap", Switch toggle):
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case ("type", InputView input):
                    // The whole text is set in one step, so TextChanged fires once and Completed
                    // is never raised; on Android each keystroke changes the text and the enter
                    // key raises Completed.
                    input.Text = words.Length > 2 ? words[2] : string.Empty;
                    break;
                // Index -1 clears the selection, which a person cannot do from the Android picker
                // dialog.
                case ("pick", Picker picker) when words.Length > 2 && int.TryParse(words[2], out int index) && index >= -1 && index < picker.Items.Count:
                    picker.SelectedIndex = index;
                    break;
                case ("sign", SignaturePadView pad):
                    pad.Strokes = pad.Strokes.Append(Stroke(pad.Strokes.Count())).ToList();
                    break;
                default:
                    Console.WriteLine(Usage);
                    break;
            }
            return true;
        }

        /// <summary>A zigzag across the pad, a little lower for each stroke already there.</summary>
        static List<Point> Stroke(int strokesBefore) =>
            Enumerable.Range(0, 9).Select(i => new Point(20 + 30 * i, 20 + 15 * strokesBefore + (i % 2) * 60)).ToList();
    }
}
