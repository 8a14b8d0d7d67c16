// Stand-in for Outlook and Add-in Express hosting the add-in: loads WelvaTra.AddinModule into the in-memory Outlook,
// shows its forms and runs typed commands on the UI thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.OL;
using OutlookStandIn;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;

namespace OutlookHost
{
    public class Host
    {
        static readonly MethodInfo OnActivated = typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance);
        readonly StringBuilder output = new StringBuilder();
        readonly object running = new object();
        readonly HashSet<Form> activated = new HashSet<Form>();
        readonly Dictionary<ADXOlFormsCollectionItem, ADXOlForm> explorerForms = new Dictionary<ADXOlFormsCollectionItem, ADXOlForm>();
        readonly List<Form> inspectorForms = new List<Form>();
        Form explorerWindow, inspectorWindow;
        int depth;

        public StandInApplication App { get; private set; }
        public ADXAddinModule Module { get; private set; }

        // Starts the UI thread with Outlook and the add-in; returns what the start printed.
        public string Start(string mailboxPath)
        {
            Exception error = null;
            var ready = new ManualResetEvent(false);
            // Outlook runs add-ins on its own main thread; here a separate STA thread loads the
            // add-in and then runs the message loop of a blank form that stands for the explorer
            // window, and every later command is marshalled onto that thread.
            var thread = new Thread(() =>
            {
                try { Load(mailboxPath); } catch (Exception e) { error = e; }
                ready.Set();
                if (error == null) Application.Run(explorerWindow);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            if (error != null) throw new InvalidOperationException("host start failed", error);
            return TakeOutput();
        }

        // Runs one command on the UI thread; returns once it ended or waits in a modal dialog.
        public string Run(string command)
        {
            if (command.Trim() == "quit")
            {
                explorerWindow.Invoke((Action)Application.ExitThread);
                return TakeOutput();
            }
            lock (running)
            {
                Post(() => Command(command));
                while (!(bool)explorerWindow.Invoke((Func<bool>)Settled)) Thread.Sleep(20);
                return TakeOutput();
            }
        }

        void Post(Action action) => explorerWindow.BeginInvoke((Action)(() =>
        {
            depth++;
            try { Guard(action); } finally { depth--; }
        }));

        // True once the command has ended or waits in a modal dialog; windows that showed up meanwhile get activated first.
        bool Settled()
        {
            var fresh = Fresh();
            if (fresh.Count > 0) Post(() => fresh.ForEach(Activate));
            return fresh.Count == 0 && (depth == 0 || OpenForms().Any(f => f.Modal && f.Visible));
        }

        void Load(string mailboxPath)
        {
            Application.ThreadException += (s, e) => Print(Describe(e.Exception));
            App = StandInApplication.LoadMailbox(mailboxPath);
            explorerWindow = new Form { Tag = App.Explorer };
            var type = Assembly.Load("WelvaTra").GetTypes()
                .First(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == "WelvaTra.AddinModule");
            Module = (ADXAddinModule)Activator.CreateInstance(type);
            Print("loaded " + type.FullName);
            Guard(() => Module.OnConnection(App));
            Guard(Module.OnStartupComplete);
            App.Explorer.FolderSwitch += ShowExplorerForms;
            App.InspectorOpened += ShowInspector;
            explorerWindow.Show();
            Guard(ShowExplorerForms);
            Fresh().ForEach(Activate);
        }

        void Command(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "folder":
                    App.Explorer.SwitchFolder(Folder(arg));
                    Print("folder " + App.Explorer.CurrentFolder.FolderPath);
                    break;
                case "select":
                    var items = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Item).ToArray();
                    Print("selected " + string.Join(", ", items.Select(Describe)));
                    App.Explorer.Select(items);
                    break;
                // Outlook can keep several inspectors open; this host keeps one, closing the
                // current inspector and its forms before it opens another.
                case "open":
                    var opened = Item(arg);
                    CloseInspector();
                    Print("open " + Describe(opened));
                    App.OpenInspector(opened);
                    break;
                case "compose":
                    var to = arg.Split(new[] { ' ' }, 2);
                    CloseInspector();
                    App.OpenInspector(App.CreateMail(to[0], to.Length > 1 ? to[1] : ""));
                    Print("compose to " + to[0]);
                    break;
                case "close":
                    CloseInspector();
                    Print("closed");
                    break;
                case "click":
                    var button = Components<ADXRibbonButton>().FirstOrDefault(b => b.Caption == arg || b.Id == arg)
                                 ?? throw new ArgumentException("no ribbon button " + arg);
                    Print("click " + button.Id);
                    // The click context is the open inspector if there is one, else the explorer,
                    // whichever ribbon the button belongs to.
                    button.Click((object)App.Inspector ?? App.Explorer);
                    break;
                case "backstage":
                    var command = Components<ADXBackstageFastCommandButton>().FirstOrDefault(b => b.Caption == arg || b.Id == arg)
                                  ?? throw new ArgumentException("no backstage button " + arg);
                    Print("backstage " + command.Id);
                    command.Click(App.Explorer);
                    break;
                case "send":
                    var mail = App.Inspector?.CurrentItem as MailItem ?? throw new InvalidOperationException("no mail open");
                    mail.Send();
                    var sentTo = ((StandInItem)mail).Folder;
                    Print(sentTo == null ? "send cancelled" : "sent to " + sentTo.FolderPath);
                    if (sentTo != null) CloseInspector();
                    break;
                case "show":
                    var folder = arg == "" ? (StandInFolder)App.Explorer.CurrentFolder : Folder(arg);
                    Print(folder.FolderPath);
                    var n = 0;
                    foreach (var i in folder.Contents)
                        Print($"{++n}. {Describe(i)} categories={i.Categories} unread={i.UnRead}"
                              + string.Concat(i.NamedValues.Select(v => $" {v.Key}={v.Value}")));
                    break;
                case "windows":
                    foreach (var f in OpenForms().Where(f => f.Visible))
                    {
                        Print($"{f.GetType().FullName} \"{f.Text}\"");
                        foreach (var b in All(f).OfType<WebBrowser>())
                            Print("  browser " + b.Parent.Controls.OfType<TextBox>().FirstOrDefault()?.Text);
                    }
                    break;
                case "script":
                    Script(arg);
                    break;
                case "press":
                    var pressed = All(TopForm()).OfType<Button>()
                                      .FirstOrDefault(b => b.Visible && string.Equals(b.Text.Replace("&", ""), arg, StringComparison.OrdinalIgnoreCase))
                                  ?? throw new ArgumentException("no button " + arg);
                    Print($"press {pressed.Text.Replace("&", "")} in \"{TopForm().Text}\"");
                    pressed.PerformClick();
                    break;
                case "menu":
                    var entry = All(TopForm()).Select(c => c.ContextMenuStrip).Where(m => m != null).Distinct()
                                    .SelectMany(m => m.Items.OfType<ToolStripMenuItem>()).FirstOrDefault(i => i.Text == arg)
                                ?? throw new ArgumentException("no context menu item " + arg);
                    Print($"menu {arg} in \"{TopForm().Text}\"");
                    entry.PerformClick();
                    break;
                case "type":
                    var form = TopForm();
                    var box = form.ActiveControl as TextBox ?? All(form).OfType<TextBox>().FirstOrDefault(b => b.Visible && b.Enabled)
                              ?? throw new InvalidOperationException($"no text box in \"{form.Text}\"");
                    box.Text = arg;
                    Print($"typed into \"{form.Text}\"");
                    break;
                default:
                    Print("unknown command " + parts[0]);
                    break;
            }
        }

        // The call the page's script makes on window.external: Method('text', 12, true).
        void Script(string call)
        {
            var m = Regex.Match(call, @"^(\w+)\s*\((.*)\)$");
            if (!m.Success) throw new ArgumentException("expected Method(args): " + call);
            var args = Regex.Matches(m.Groups[2].Value, @"'[^']*'|""[^""]*""|[^,\s][^,]*").Cast<Match>()
                            .Select(a => a.Value.Trim()).ToList();
            var browser = OpenForms().Where(f => f.Visible).Reverse().SelectMany(f => All(f).OfType<WebBrowser>())
                              .FirstOrDefault(b => b.ObjectForScripting != null) ?? throw new InvalidOperationException("no browser");
            var target = browser.ObjectForScripting;
            var method = target.GetType().GetMethods().FirstOrDefault(x => x.Name == m.Groups[1].Value && x.GetParameters().Length == args.Count)
                         ?? throw new MissingMethodException(target.GetType().Name, m.Groups[1].Value);
            var values = method.GetParameters().Select((p, i) => Argument(args[i], p.ParameterType)).ToArray();
            var result = method.Invoke(target, values);
            Print(method.ReturnType == typeof(void) ? "called " + method.Name : "=> " + (result ?? "null"));
        }

        static object Argument(string text, Type type)
        {
            if (text == "null") return null;
            if (text.Length > 1 && (text[0] == '\'' || text[0] == '"')) text = text.Substring(1, text.Length - 2);
            // A parameter typed object receives the text as a string, so Method(12) hands it "12",
            // unlike a page script, whose numbers and booleans keep their types.
            return Convert.ChangeType(text, type == typeof(object) ? typeof(string) : type, CultureInfo.InvariantCulture);
        }

        void ShowExplorerForms()
        {
            var folder = (StandInFolder)App.Explorer.CurrentFolder;
            explorerWindow.Text = folder.Name + " - Outlook";
            foreach (var item in Components<ADXOlFormsManager>().SelectMany(m => m.Items))
            {
                explorerForms.TryGetValue(item, out var form);
                // Add-in Express picks explorer forms by the folder's default item type; here the
                // kinds of the items in the folder decide, so a folder of mails fits olMailItem,
                // and an empty folder counts as mail.
                var fits = item.Enabled && Fits(item.ExplorerItemTypes, folder.Contents.Select(i => i.Kind).DefaultIfEmpty("mail"));
                if (fits && form == null)
                {
                    form = explorerForms[item] = CreateForm(item);
                    form.ExplorerObj = App.Explorer;
                }
                if (form != null) form.Visible = fits;
            }
        }

        void ShowInspector(StandInInspector inspector)
        {
            var item = (StandInItem)inspector.CurrentItem;
            inspectorWindow = new Form { Tag = inspector, Text = item.Subject + " - " + item.Kind };
            inspectorWindow.Show();
            foreach (var formsItem in Components<ADXOlFormsManager>().SelectMany(m => m.Items)
                         .Where(i => i.Enabled && Fits(i.InspectorItemTypes, new[] { item.Kind })))
            {
                var form = CreateForm(formsItem);
                form.InspectorObj = inspector;
                inspectorForms.Add(form);
                form.Show();
            }
        }

        void CloseInspector()
        {
            if (App.Inspector == null) return;
            inspectorForms.ForEach(f => f.Close());
            inspectorForms.Clear();
            inspectorWindow.Close();
            App.CloseInspector();
        }

        ADXOlForm CreateForm(ADXOlFormsCollectionItem item) =>
            (ADXOlForm)Activator.CreateInstance(Module.GetType().Assembly.GetType(item.FormClassName, true));

        // An item type fits when the enum names the kind, e.g. olMailItem for "mail".
        static bool Fits(Enum types, IEnumerable<string> kinds) =>
            kinds.Any(k => Enum.GetNames(types.GetType()).Where(n => n.Equals("ol" + k + "Item", StringComparison.OrdinalIgnoreCase))
                               .Any(n => types.HasFlag((Enum)Enum.Parse(types.GetType(), n))));

        // Plays the window manager, which Xvfb lacks: each window that shows up is activated once.
        List<Form> Fresh() => OpenForms().Where(f => f.Visible && activated.Add(f)).ToList();

        /// <summary>
        /// Besides Activate, OnActivated is invoked through reflection so the form's Activated
        /// handlers run as they would when a window manager activates it.
        /// </summary>
        void Activate(Form form) => Guard(() =>
        {
            form.Activate();
            OnActivated.Invoke(form, new object[] { EventArgs.Empty });
        });

        IEnumerable<T> Components<T>() => Module.GetContainer().Components.OfType<T>();

        StandInFolder Folder(string path) => App.FindFolder(path) ?? throw new ArgumentException("no folder " + path);

        StandInItem Item(string number) => ((StandInFolder)App.Explorer.CurrentFolder).Contents[int.Parse(number) - 1];

        static List<Form> OpenForms() => Application.OpenForms.Cast<Form>().ToList();

        static Form TopForm() => OpenForms().LastOrDefault(f => f.Visible && f.Modal) ?? OpenForms().Last(f => f.Visible);

        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        static string Describe(StandInItem item) => $"{item.Kind} \"{item.Subject}\"";

        static string Describe(Exception e) => e is TargetInvocationException t && t.InnerException != null
            ? Describe(t.InnerException) : e.GetType().FullName + ": " + e.Message;

        /// <summary>
        /// Exceptions from add-in code are printed to the output and swallowed, so a failing
        /// handler ends only the current step and later commands still run.
        /// </summary>
        void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Print(Describe(e)); }
        }

        void Print(string text)
        {
            lock (output) output.AppendLine(text);
        }

        string TakeOutput()
        {
            lock (output)
            {
                var text = output.ToString();
                output.Clear();
                return text;
            }
        }
    }
}
