using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using OutlookStandIn;
using Tortador.Library.Utility;
using Tortador.Taldeto.OutlookDesktop;
using Xunit;

namespace Tests
{
    // The add-in's internal classes, reached by reflection (no InternalsVisibleTo), and a small mailbox.
    static class Rules
    {
        /// <summary>
        /// Finds the type in the add-in's namespace, throwing if it is missing, and the method by
        /// name alone: an overloaded name throws AmbiguousMatchException, and a missing one gives a
        /// NullReferenceException at Invoke. target is null for static methods.
        /// </summary>
        public static object Call(string type, string method, object target, params object[] args) =>
            typeof(TaldetoGlobal).Assembly.GetType("Tortador.Taldeto.OutlookDesktop." + type, true)
                .GetMethod(method, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(target, args);

        static string P(string name, string value) =>
            $"<property name='http://schemas.microsoft.com/mapi/string/{{00020329-0000-0000-C000-000000000046}}/{name}/0x0000001F' value='{value}'/>";

        /// <summary>
        /// The configuration items cover edge cases. The subject "Root" must find ROOT, and empty
        /// or unlisted properties are dropped. For "Contact", the contact item is passed over and
        /// the first of two mails whose subjects differ only in case wins. Other's Name is not
        /// returned.
        /// </summary>
        public static readonly StandInApplication App = Load(
            "<folder name='TaldetoConfiguration'>" +
            "<mail subject='ROOT'>" + P("Name", "Contoso CRM") + P("SyncCategory", "CRM") + P("Modules", "") + P("Module", "unlisted") + "</mail>" +
            "<mail subject='Folder.Email'>" + P("CreateNew_FolderPath", @"\CRM\Tracked") + P("SyncCategory", "unlisted") + "</mail>" +
            "<contact subject='Contact' />" +
            "<mail subject='contact'>" + P("SyncCategory", "CRM Contact") + "</mail>" +
            "<mail subject='Contact'>" + P("SyncCategory", "second") + "</mail>" +
            "<mail subject='Other'>" + P("Name", "ignored") + "</mail></folder>" +
            "<folder name='CRM'><folder name='Tracked' /></folder>" +
            "<folder name='Archive'><folder name='Old'><folder name='Deep' /></folder></folder>" +
            "<folder name='Inbox'>" +
            "<contact subject='c1' email1='Frank.Miller@Fabrikam.example' email2=\"'Frank@Home.example'\" email3='FRANK.MILLER@fabrikam.example' size='10' />" +
            "<contact subject='c2' email1='ann@Excluded.example' email2='/o=Contoso/cn=ann' email3=\"Ann@Kept.example'\" />" +
            "<contact subject='c3' /></folder>");

        static StandInApplication Load(string folders)
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "<mailbox store='me@contoso.example' user='Me' address='me@contoso.example' exchangeVersion='15.1'>" + folders + "</mailbox>");
            // The temp file is deleted whether loading succeeds or throws.
            try { return StandInApplication.LoadMailbox(path); } finally { File.Delete(path); }
        }
    }

    public class ItemRecipientHelperTests
    {
        static string Addresses(string subject, params string[] excluded)
        {
            var helper = typeof(TaldetoGlobal).Assembly.CreateInstance("Tortador.Taldeto.OutlookDesktop.Library.ItemRecipientHelper");
            // ExcludedDomains is left null, not an empty list, when no domains are given.
            helper.GetType().GetProperty("ExcludedDomains").SetValue(helper, excluded.Length == 0 ? null : excluded.ToList());
            var item = Rules.App.FindFolder("Inbox").Contents.First(i => i.Subject == subject);
            var list = (StringPairList)Rules.Call("Library.ItemRecipientHelper", "GetEmailAddressesForItem", helper, item);
            // Pairs are joined as key=value with semicolons; a null list from the helper gives
            // null, as for c3.
            return list == null ? null : string.Join(";", list.Select(p => p.Key + "=" + p.Value));
        }

        [Fact]
        public void ContactAddressesAreLowerCasedUnquotedAndUniqueWithoutSize() =>
            Assert.Equal("email=frank.miller@fabrikam.example;email=frank@home.example", Addresses("c1"));

        [Fact]
        public void ExcludedDomainsAndNonSmtpAddressesAreLeftOutAndOnlyALeadingQuoteIsTrimmed() =>
            Assert.Equal("email=ann@kept.example'", Addresses("c2", "EXCLUDED.example"));

        [Fact]
        public void ItemWithoutAddressesGivesNull() => Assert.Null(Addresses("c3"));
    }

    public class ClsTaldetoConfigurationTests
    {
        [Theory]
        [InlineData("Root", "Name=Contoso CRM;SyncCategory=CRM")]
        [InlineData("Folder.Email", @"CreateNew_FolderPath=\CRM\Tracked")]
        [InlineData("Contact", "SyncCategory=CRM Contact")]
        [InlineData("Other", "")]
        [InlineData("Task", "")]
        [InlineData("", "")]
        public void ReadsTheSubjectsListedPropertiesThatHaveValues(string subject, string expected)
        {
            var folder = Rules.App.FindFolder("TaldetoConfiguration");
            // GetConfiguration is static, so the target is null; an empty subject, or one with no
            // matching item, gives an empty dictionary.
            var values = (Dictionary<string, string>)Rules.Call("ClsTaldetoConfiguration", "GetConfiguration", null, subject, folder);
            Assert.Equal(expected, string.Join(";", values.Select(p => p.Key + "=" + p.Value)));
        }
    }

    public class OutlookAccessorHelperTests
    {
        static MAPIFolder Find(string method, string name, MAPIFolder from = null) =>
            (MAPIFolder)Rules.Call("Library.OutlookAccessorHelper", method, null, from ?? Rules.App.Root, name);

        [Fact]
        public void SubFolderByNameLooksAtDirectChildrenIgnoringCase()
        {
            Assert.Equal("CRM", Find("GetSubFolderByName", "crm").Name);
            // Tracked is a grandchild of the root, so a lookup among direct children finds
            // nothing.
            Assert.Null(Find("GetSubFolderByName", "Tracked"));
        }

        [Fact]
        public void FolderByPathWalksEachSegmentAndMissingSegmentGivesNull()
        {
            Assert.Same(Rules.App.FindFolder(@"CRM\Tracked"), Find("GetFolderByPath", @"\crm\TRACKED"));
            Assert.Null(Find("GetFolderByPath", @"\CRM\Missing"));
        }

        [Fact]
        public void FolderByNameSearchesEveryLevelBelowTheRoot()
        {
            Assert.Same(Rules.App.FindFolder(@"Archive\Old\Deep"), Find("GetFolderByName", "deep"));
            // The mailbox's store name gives null, since the search covers the folders below the
            // root and not the root itself.
            Assert.Null(Find("GetFolderByName", "me@contoso.example"));
        }
    }

    public class FindTheMatchInStringTests
    {
        [Theory]
        [InlineData("crm", "CRM", true)]
        [InlineData("Follow up,CRM", "crm", true)]
        [InlineData("CRM,Follow up", "crm", true)]
        [InlineData("Follow up", "CRM", false)]
        [InlineData(" ", "CRM", false)]
        public void MatchesAWholeOrCommaSeparatedCategoryIgnoringCase(string categories, string category, bool found) =>
            Assert.Equal(found, TaldetoGlobal.FindTheMatchInString(categories, category));
    }
}
