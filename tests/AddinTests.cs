using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using OutlookHost;
using Tortador.Logging;
using Tortador.Taldeto.OutlookDesktop;
using Tortador.Taldeto.OutlookDesktop.Forms;
using Xunit;

// The add-in keeps its state in statics and runs one UI thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelvaTra.Tests
{
    // Outlook with the add-in loaded by the host program, the HKLM settings given, and the mailbox file.
    sealed class Outlook : IDisposable
    {
        /// <summary>
        /// HKLM key filled with the given settings and deleted on both start and Dispose, so each
        /// Outlook sees only its own values.
        /// </summary>
        const string Key = @"Software\Tortador Technology Solutions, Inc.";
        /// <summary>
        /// Private static flag of TaldetoGlobal, read by reflection; it turns true once the
        /// add-in's global start-up has run, which the constructor resets and then waits for.
        /// </summary>
        static readonly FieldInfo HasGlobalInit = typeof(TaldetoGlobal).GetField("hasGlobalInit", BindingFlags.NonPublic | BindingFlags.Static);
        readonly Host host = new Host();

        /// <summary>
        /// settings alternate name and value, as in "OverrideUrl", Url; an odd count throws
        /// IndexOutOfRangeException when the last name reaches for its value.
        /// </summary>
        public Outlook(string mailbox = "example-mailbox.xml", params string[] settings)
        {
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            using (var key = Registry.LocalMachine.CreateSubKey(Key))
                for (var i = 0; i < settings.Length; i += 2) key.SetValue(settings[i], settings[i + 1]);
            // A new Outlook process starts with none of the add-in's statics set.
            typeof(TaldetoGlobal).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            HasGlobalInit.SetValue(null, false);
            TaldetoGlobal.BrowserWindows = null;
            host.Start(mailbox);
            // Polls every 50 ms at most 200 times, about 10 seconds; if start-up has not finished
            // by then, the constructor returns anyway and the test goes on.
            for (var waited = 0; !(bool)HasGlobalInit.GetValue(null) && waited < 200; waited++) Thread.Sleep(50);
        }

        /// <summary>
        /// Sends the commands in order and joins their outputs with nothing between them, so
        /// assertions look for text anywhere in the combined result.
        /// </summary>
        public string Run(params string[] commands) => string.Concat(commands.Select(host.Run));

        public string Show(string folder) => Run("show " + folder);

        public void Dispose()
        {
            host.Run("quit");
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
        }
    }

    public class AddinTests
    {
        const string Url = "http://localhost:5081/";
        const string ComposeAndTrack = "adxRibbonButton_6d12d173ffdb4d0ba3073005c226b7b8";

        [Fact]
        public void StartUpReadsTheMailboxConfigurationAndTheRegistryIntoSettingsAndLogs()
        {
            // ExcludedDomainsList is written too, but only the category, smart-convert and URL
            // values are checked here.
            using (new Outlook("example-mailbox.xml", "OverrideUrl", Url, "ExcludedDomainsList", "contoso.example"))
            {
                var settings = TaldetoGlobal.Settings;
                Assert.Equal("CRM", settings.Category);
                Assert.Equal("CRM Task", settings.CategoryTask);
                Assert.True(settings.SmartConvertEnabled);
                Assert.Equal(@"\CRM\Tracked", settings.SmartConvertFolderPath);
                Assert.Equal(Url, settings.UrlBase);
                // Today's log name, with month and day not zero-padded, so a single-digit month or
                // day appears as one digit.
                var log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WelvaTra", "Logs",
                                       $"outlook-log ({DateTime.Now.Year}-{DateTime.Now.Month}-{DateTime.Now.Day}).txt");
                // FileShare.ReadWrite lets the file open while the add-in's logger still holds it
                // open for writing.
                using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    Assert.Contains(@"CreateNew_FolderPath = \CRM\Tracked", reader.ReadToEnd());
            }
        }

        [Fact]
        public void SidebarShowsTheHomePageThenLooksUpTheSelectedContact()
        {
            using (var outlook = new Outlook("example-mailbox.xml", "OverrideUrl", Url))
            {
                // Right after start-up the sidebar shows the bare base URL; after selecting the
                // third item, a contact as the scripting test shows, it shows the GetSidebar
                // lookup.
                Assert.Contains("browser " + Url + Environment.NewLine, outlook.Run("windows"));
                Assert.Contains("browser " + Url + "Home/GetSidebar?", outlook.Run("select 3", "windows"));
            }
        }

        [Fact]
        public void TrackInBasicModeFilesTheMailWithCategoryAndSourceFolder()
        {
            using (var outlook = new Outlook("example-mailbox.xml", "BasicMode", "1"))
            {
                outlook.Run("select 1", "click Track in CRM");
                Assert.Contains("mail \"Quote for the spring order\" categories=CRM unread=True taldeto.SourceFolderPath=Inbox",
                                outlook.Show(@"CRM\Tracked"));
            }
        }

        [Fact]
        public void TrackWithoutConfigurationOpensFrmConfigMissingAndChangesNothing()
        {
            var mailbox = Path.GetTempFileName();
            File.WriteAllText(mailbox, "<mailbox store=\"s\" address=\"a@b.example\"><folder name=\"Inbox\"><mail subject=\"M\" /></folder></mailbox>");
            using (var outlook = new Outlook(mailbox, "BasicMode", "1"))
            {
                // The Inbox listing must match exactly before and after: the configuration-missing
                // dialog, dismissed with OK, leaves the mail's categories and folder alone.
                var before = outlook.Show("Inbox");
                Assert.Contains(typeof(FrmConfigMissing).FullName, outlook.Run("select 1", "click Track in CRM", "windows"));
                outlook.Run("press OK");
                Assert.Equal(before, outlook.Show("Inbox"));
            }
        }

        [Fact]
        public void ComposeAndTrackSendsIntoTheSmartConvertFolderAndAPlainSendIsLeftAlone()
        {
            using (var outlook = new Outlook("example-mailbox.xml", "BasicMode", "1"))
            {
                // The first mail goes out through the compose-and-track button and the second
                // through a plain send, whose output names the mailbox's Sent Items path; only the
                // tracked mail may land in CRM\Tracked.
                outlook.Run("compose bob@fabrikam.example Tracked", "click " + ComposeAndTrack);
                Assert.Contains("sent to \\\\ann.smith@contoso.example\\Sent Items", outlook.Run("compose bob@fabrikam.example Plain", "send"));
                Assert.Contains("mail \"Tracked\"", outlook.Show(@"CRM\Tracked"));
                Assert.DoesNotContain("Plain", outlook.Show(@"CRM\Tracked"));
            }
        }

        [Fact]
        public void AboutOpensFormAbout()
        {
            using (var outlook = new Outlook())
            {
                // The About form is closed afterwards so no window is left open for the next test.
                Assert.Contains(typeof(formAbout).FullName, outlook.Run("backstage About DaldeTia", "windows"));
                outlook.Run("press Close");
            }
        }

        [Fact]
        public void ScriptingApiSharesStateAndAnswersValuesOfTheSelectedItem()
        {
            using (var outlook = new Outlook("example-mailbox.xml", "OverrideUrl", Url))
            {
                outlook.Run("select 3");
                Assert.Contains("=> contact", outlook.Run("script GetValue('ModuleType')"));
                Assert.Matches("=> [0-9A-F]{8,}", outlook.Run("script GetValue('EntryId')"));
                // SetValue with type Boolean stores a value that GetValue reads back as True.
                Assert.Contains("=> True", outlook.Run("script SetValue('isAttachmentChecked', 'true', 'Boolean')", "script GetValue('isAttachmentChecked')"));
                Assert.Contains("=> CRM", outlook.Run("script GetState('@Taldeto.SyncConfig.Root.SyncCategory')"));
                // A window the page opens sets the state; the sidebar reads it after that window closed.
                Assert.Contains("browser " + Url + "Home/Note", outlook.Run("script OpenWindow(400, 300, '/Home/Note', false, '')", "windows"));
                // The state is set from the opened window, which is then closed; reading it
                // afterwards from the sidebar shows that both share one store.
                outlook.Run("script SetState('color', 'blue')", "script CloseWindow(true)");
                Assert.Contains("=> blue", outlook.Run("script GetState('color')"));
            }
        }

        [Fact]
        public void ChangedServiceAddressBecomesUrlBaseAndIsSavedForTheUser()
        {
            using (var outlook = new Outlook("example-mailbox.xml", "OverrideUrl", Url))
            {
                // The new address becomes UrlBase at once and is saved under HKCU as BaseUrl; the
                // value is deleted here because Dispose clears only the HKLM key.
                outlook.Run("menu Change MatrixPlace Service Address", "type http://localhost:5082/", "press OK");
                Assert.Equal("http://localhost:5082/", TaldetoGlobal.Settings.UrlBase);
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Tortador", true))
                {
                    Assert.Equal("http://localhost:5082/", key.GetValue("BaseUrl"));
                    key.DeleteValue("BaseUrl");
                }
            }
        }

        [Fact]
        public void DialogsOpenOnTheirDefaultAddressOrOnLoadUrl()
        {
            // formDialog, with no LoadUrl, shows its built-in default address; formTrack shows the
            // LoadUrl set before it is shown.
            Assert.Equal("https://portal.example/Home/Settings", AddressOnFirstActivation(new formDialog()));
            Assert.Equal("http://localhost:5083/track/", AddressOnFirstActivation(new formTrack { LoadUrl = "http://localhost:5083/track/" }));
        }

        // What the window manager does when the dialog is shown.
        static string AddressOnFirstActivation(Form dialog)
        {
            // Disposing the form closes it, so no window stays open after the check.
            using (dialog)
            {
                dialog.Show();
                typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { EventArgs.Empty });
                // Single needs exactly one TextBox anywhere in the form's control tree; none, or
                // more than one, throws InvalidOperationException.
                return Controls(dialog).OfType<TextBox>().Single().Text;
            }
        }

        /// <summary>
        /// Every descendant of c, depth first, with each control listed before its own children.
        /// </summary>
        static IEnumerable<Control> Controls(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x)));

        [Fact]
        public void LogFilesManagerZipsOldLogsPerWeekAndRemovesTheOldestZipsPastTheLimit()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // Files are dated 0, 8, 15 and 22 days before the manager's own cut-off; since each
            // gap is at least 7 days, every age falls in a different week, and 2 prefixes times 4
            // ages gives 8 old logs.
            var cutOff = LogFilesManager.CalcLastModifiedDate(DateTime.Now);
            foreach (var days in new[] { 0, 8, 15, 22 })
            foreach (var prefix in new[] { "app", "appx" })
            {
                var file = Path.Combine(folder, $"{prefix}-{days}.txt");
                File.WriteAllText(file, new string('x', 4000));
                File.SetLastWriteTime(file, cutOff.AddDays(-days));
            }
            // Written now, so it is newer than the cut-off and must stay unzipped.
            File.WriteAllText(Path.Combine(folder, "app-new.txt"), "this week");
            // Stops any manager still running and resets its private _started flag, so the Start
            // below begins as though the manager had never run.
            LogFilesManager.Terminate();
            typeof(LogFilesManager).GetField("_started", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // "appx" keeps all its zips; the limit of "app" applies to its own only.
            LogFilesManager.Start(folder, folder, new LogFilesManager.FileGroup("app", "txt", 0.0001, 2), new LogFilesManager.FileGroup("appx"));
            // Waits at most about 10 seconds until app-new.txt is the only app-*.txt left; that
            // pattern needs a hyphen right after app, so appx files don't count, and the extra
            // half second leaves time for the appx group.
            for (var waited = 0; Directory.GetFiles(folder, "app-*.txt").Length > 1 && waited < 200; waited++) Thread.Sleep(50);
            Thread.Sleep(500);
            LogFilesManager.Terminate();

            // Every old log must be zipped and removed: each prefix gets 4 weekly zips, app drops
            // its oldest past its limit of 2, and appx keeps all 4, so 6 zips remain.
            Assert.Equal(new[] { "app-new.txt" }, Directory.GetFiles(folder, "*.txt").Select(Path.GetFileName));
            var zips = Directory.GetFiles(folder, "*.zip").Select(Path.GetFileName).OrderBy(n => n).ToList();
            Assert.Equal(6, zips.Count);
            Assert.All(zips, z => Assert.Matches(@"^appx?-Logs-\d{4}-w\d\d-000\.zip$", z));
            Assert.Equal(4, zips.Count(z => z.StartsWith("appx-")));
            Directory.Delete(folder, true);
        }
    }
}
