/*
 * Each test builds event properties with the Item or Web helper, creates a receiver through
 * Receiver and lets Records collect the files the handler adds. AssertRecord then checks the OPT,
 * OBJTYPE, DETAILS and WHO tags. Parallel runs are disabled because every test diffs the same
 * folder and would otherwise pick up the others' files. The last two tests run the example program
 * instead of calling receivers directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Windows.Forms;
using Microsoft.SharePoint;
using SelviBex.ListEvent;
using SelviBex.ListItemEvent;
using SelviBex.WebEvents;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// Calls the receivers as SharePoint does (properties, then the handler) and reads the records that
    /// Common writes to the first character of Application.StartupPath + :\TempPath.
    /// </summary>
    public class ReceiverTests
    {
        /// <summary>
        /// For example, a StartupPath of C:\tests\bin gives C:\TempPath.
        /// </summary>
        private static readonly string Folder = Application.StartupPath.Substring(0, 1) + @":\TempPath";

        /// <summary>
        /// Files left by earlier tests stay in the folder, so only names absent before the handler
        /// ran count, and startTime.txt is skipped. The records are read as UTF-16
        /// (Encoding.Unicode).
        /// </summary>
        private static string[] Records(Action handle)
        {
            Directory.CreateDirectory(Folder);
            string[] before = Directory.GetFiles(Folder);
            handle();
            return Directory.GetFiles(Folder).Except(before).Where(file => !file.EndsWith("startTime.txt"))
                .Select(file => File.ReadAllText(file, Encoding.Unicode)).ToArray();
        }

        /// <summary>
        /// Non-greedy, so the first &lt;OPT&gt;…&lt;/OPT&gt; pair is taken; a missing tag gives ""
        /// because a failed match's group value is empty.
        /// </summary>
        private static string Tag(string record, string tag)
        {
            return Regex.Match(record, "<" + tag + ">(.*?)</" + tag + ">").Groups[1].Value;
        }

        private static T Receiver<T>() where T : new()
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/", Path.GetTempPath(), "default.aspx", "", TextWriter.Null));
            return new T();
        }

        /// <summary>
        /// The list is titled "Shared Documents" for a document library and "Tasks" for any other
        /// base type, and the content type is named "Folder" only for folders; ListItem.ParentList
        /// is the same object as List.
        /// </summary>
        private static SPItemEventProperties Item(SPEventReceiverType type, SPBaseType list = SPBaseType.DocumentLibrary, SPFileSystemObjectType kind = SPFileSystemObjectType.File,
            string before = "Shared Documents/Plan.docx", string after = "Shared Documents/Plan.docx", string name = "Plan.docx")
        {
            var parent = new SPList { BaseType = list, Title = list == SPBaseType.DocumentLibrary ? "Shared Documents" : "Tasks" };
            return new SPItemEventProperties
            {
                EventType = type, List = parent, Web = new SPWeb { Title = "Team" }, WebUrl = "http://sp/team", UserDisplayName = "Ann Lee", BeforeUrl = before, AfterUrl = after,
                ListItem = new SPListItem
                {
                    Name = name, Title = "Plan", DisplayName = "Plan", ParentList = parent, FileSystemObjectType = kind,
                    ContentType = new SPContentType { Name = kind == SPFileSystemObjectType.Folder ? "Folder" : "Item" },
                },
            };
        }

        /// <summary>
        /// Exactly one new record is required. The four tags are compared as one array, so a
        /// failure shows all four; WHO is always "Ann Lee" from the helpers.
        /// </summary>
        private static void AssertRecord(string[] records, string operation, string objectType, string details)
        {
            Assert.Single(records);
            Assert.Equal(new[] { operation, objectType, details, "Ann Lee" }, new[] { Tag(records[0], "OPT"), Tag(records[0], "OBJTYPE"), Tag(records[0], "DETAILS"), Tag(records[0], "WHO") });
        }

        /// <summary>
        /// A null operation means the handler must write nothing: a _catalogs/masterpage URL,
        /// ItemFileConverted, ContextEvent and an ItemDeleted whose before and after URLs are
        /// equal. A null AfterUrl on ItemAdded means a restore from the recycle bin. ItemFileMoved
        /// within one folder is a rename with "/name" paths, and to another folder a move.
        /// </summary>
        [Theory]
        [InlineData("ItemAdded", SPBaseType.DocumentLibrary, SPFileSystemObjectType.File, null, "Shared Documents/Plan.docx", "Added", "Document", "[Document] Added: Plan.docx")]
        [InlineData("ItemAdded", SPBaseType.DocumentLibrary, SPFileSystemObjectType.Folder, null, "Shared Documents/Plan", "Added", "Folder", "[Folder] Added: Plan.docx")]
        [InlineData("ItemAdded", SPBaseType.GenericList, SPFileSystemObjectType.File, null, "Lists/Tasks/1_.000", "Added", "List Item", "[List Item] Added: Plan.docx")]
        [InlineData("ItemAdded", SPBaseType.DocumentLibrary, SPFileSystemObjectType.File, null, null, "Restored from Recyle Bin", "Document", "[Document] Restored <SLASH_R><SLASH_N> From: Recyle bin <SLASH_R><SLASH_N> To: Shared Documents")]
        [InlineData("ItemAdded", SPBaseType.GenericList, SPFileSystemObjectType.File, null, null, "Restored from Recyle Bin", "List Item", "[List Item] Restored <SLASH_R><SLASH_N> From: Recyle bin <SLASH_R><SLASH_N> To: Tasks")]
        [InlineData("ItemAdded", SPBaseType.DocumentLibrary, SPFileSystemObjectType.File, "_catalogs/masterpage/v4.master", "_catalogs/masterpage/v4.master", null, null, null)]
        [InlineData("ItemCheckedIn", SPBaseType.DocumentLibrary, SPFileSystemObjectType.File, null, null, "Checked In", "Document", "[Document] Checked In: Plan.docx")]
        [InlineData("ItemCheckedOut", SPBaseType.DocumentLibrary, SPFileSystemObjectType.File, null, null, "Checked Out", "Document", "[Document] Checked Out: Plan.docx")]
        [InlineData("ItemUncheckedOut", SPBaseType.DocumentLibrary, SPFileSystemObjectType.File, null, null, "Check Out Discarded", "Document", "Plan.docx Document was discrad checked out for stop editing in  Shared Documents Library")]
        [InlineData("ItemAttachmentAdded", SPBaseType.GenericList, SPFileSystemObjectType.File, null, "Lists/Tasks/Attachments/1/notes.txt", "Attachment Added", "List Item", "[List Item] Attachment Added: notes.txt")]
        [InlineData("ItemAttachmentDeleted", SPBaseType.GenericList, SPFileSystemObjectType.File, "Lists/Tasks/Attachments/1/notes.txt", null, "Attachment Deleted", "List Item", "[List Item] Attachment Deleted: notes.txt")]
        [InlineData("ItemFileMoved", SPBaseType.DocumentLibrary, SPFileSystemObjectType.File, "Shared Documents/Plan.docx", "Archive/Plan.docx", "Moved", "Document", "[Document] Moved <SLASH_R><SLASH_N> From: Shared Documents/Plan.docx<SLASH_R><SLASH_N> To: Archive/Plan.docx")]
        [InlineData("ItemFileMoved", SPBaseType.DocumentLibrary, SPFileSystemObjectType.File, "Shared Documents/Plan.docx", "Shared Documents/Plan2.docx", "Renamed", "Document", "[Document] Renamed:<SLASH_R><SLASH_N> From: /Plan.docx<SLASH_R><SLASH_N> TO: /Plan2.docx")]
        [InlineData("ItemFileMoved", SPBaseType.DocumentLibrary, SPFileSystemObjectType.Folder, "Shared Documents/Plans", "Shared Documents/Old Plans", "Renamed", "Folder", "[Folder] Renamed:<SLASH_R><SLASH_N> From: /Plans<SLASH_R><SLASH_N> TO: /Old Plans")]
        [InlineData("ItemFileConverted", SPBaseType.DocumentLibrary, SPFileSystemObjectType.File, null, null, null, null, null)]
        [InlineData("ContextEvent", SPBaseType.DocumentLibrary, SPFileSystemObjectType.File, null, null, null, null, null)]
        [InlineData("ItemDeleted", SPBaseType.DocumentLibrary, SPFileSystemObjectType.File, "Shared Documents/Plan.docx", "Archive/Plan.docx", "Moved", "Document", "[Document] Moved <SLASH_R><SLASH_N> From: Shared Documents/Plan.docx<SLASH_R><SLASH_N> To: Archive/Plan.docx")]
        [InlineData("ItemDeleted", SPBaseType.DocumentLibrary, SPFileSystemObjectType.File, "Shared Documents/Plan.docx", "Shared Documents/Plan.docx", null, null, null)]
        public void ItemEventsWriteTheirRecord(string eventName, SPBaseType list, SPFileSystemObjectType kind, string before, string after, string operation, string objectType, string details)
        {
            // EventType is parsed from the same name as the handler, so the two always agree.
            var type = (SPEventReceiverType)Enum.Parse(typeof(SPEventReceiverType), eventName);
            SPItemEventProperties properties = Item(type, list, kind, before, after);
            ListItemEvent receiver = Receiver<ListItemEvent>();

            // The handler is found by the event's name, so one theory covers every item event.
            string[] records = Records(() => typeof(ListItemEvent).GetMethod(eventName).Invoke(receiver, new object[] { properties }));

            if (operation == null)
            {
                Assert.Empty(records);
                return;
            }
            AssertRecord(records, operation, objectType, details);
        }

        /// <summary>
        /// A list with no URL gives "Updated" for a List Item, while a library with a URL gives
        /// "MetaData Updated" for a Document.
        /// </summary>
        [Theory]
        [InlineData(SPBaseType.GenericList, null, "Updated", "List Item", "[Title] Updated <SLASH_R><SLASH_N> From: Old <SLASH_R><SLASH_N> To: New")]
        [InlineData(SPBaseType.DocumentLibrary, "Shared Documents/Plan.docx", "MetaData Updated", "Document", "[Title] MetaData Updated <SLASH_R><SLASH_N> From: Old <SLASH_R><SLASH_N> To: New")]
        public void ItemUpdatingWritesOneRecordPerChangedColumn(SPBaseType list, string url, string operation, string objectType, string details)
        {
            SPItemEventProperties properties = Item(SPEventReceiverType.ItemUpdating, list, before: url, after: url);
            foreach (var column in new[] { properties.BeforeProperties, properties.AfterProperties })
            {
                column["vti_sourcecontrolversion"] = "1.0";
                column["Priority"] = "High";
                // ContentTypeId differs (0x01 before, 0x0101 after), yet only Title's record is
                // expected, so a ContentTypeId change writes no record.
                column["ContentTypeId"] = column == properties.AfterProperties ? "0x0101" : "0x01";
            }
            properties.BeforeProperties["Title"] = "Old";
            properties.AfterProperties["Title"] = "New";

            AssertRecord(Records(() => Receiver<ListItemEvent>().ItemUpdating(properties)), operation, objectType, details);

            // The same properties are used again with Priority changed too, giving two records:
            // Title and Priority.
            properties.AfterProperties["Priority"] = "Low";
            Assert.Equal(2, Records(() => Receiver<ListItemEvent>().ItemUpdating(properties)).Length);
        }

        [Fact]
        public void ItemUpdatingOfACopiedDocument()
        {
            SPItemEventProperties properties = Item(SPEventReceiverType.ItemUpdating);
            foreach (var column in new[] { properties.BeforeProperties, properties.AfterProperties })
            {
                column["vti_sourcecontrolversion"] = "1.0";
                // _CopySource is set on both sides and no column changes, which gives "Copy
                // Updated".
                column["_CopySource"] = "http://sp/other/Shared Documents/Plan.docx";
            }

            string[] records = Records(() => Receiver<ListItemEvent>().ItemUpdating(properties));

            AssertRecord(records, "Copy Updated", "Document", "[Document] Copy Updated: Plan.docx");
            Assert.Equal("http://sp/team/Shared Documents", Tag(records[0], "LOCATION"));
        }

        [Theory]
        [InlineData("Copy", "Copied")]
        [InlineData("Move", "Moved")]
        public void ItemUpdatingOfSiteContentAndStructure(string job, string operation)
        {
            // The item name is "Site Content and Structure: Copy" or "...: Move", and no URLs are
            // given.
            SPItemEventProperties properties = Item(SPEventReceiverType.ItemUpdating, SPBaseType.GenericList, before: null, after: null, name: "Site Content and Structure: " + job);
            properties.BeforeProperties["Status"] = "Started";
            properties.AfterProperties["Status"] = "Operation to " + job + " /team/Shared Documents/Plan.docx to /team/Archive succeeded";
            string details = "[Plan.docx] " + operation + " <SLASH_R><SLASH_N> From: http://sp/team/Shared Documents<SLASH_R><SLASH_N> To: http://sp/team/Archive ";

            string[] records = Records(() => Receiver<ListItemEvent>().ItemUpdating(properties));

            Assert.Single(records);
            Assert.Equal(operation, Tag(records[0], "OPT"));
            Assert.Equal("Site Content and Structure", Tag(records[0], "OBJTYPE"));
            Assert.Equal(details, Tag(records[0], "DETAILS"));
        }

        [Theory]
        [InlineData("Shared Documents/Plan.docx", "Restored", "[Document] Restored: Plan.docx")]
        [InlineData("Shared Documents/Draft.docx", "Updated", "[Document] Updated: Plan.docx")]
        public void ItemUpdatingOfALibraryWithoutVersionIsARestore(string before, string operation, string details)
        {
            // Neither collection has vti_sourcecontrolversion. A BeforeUrl equal to Item's default
            // AfterUrl gives Restored; a different one (Draft.docx) gives Updated.
            SPItemEventProperties properties = Item(SPEventReceiverType.ItemUpdating, before: before);
            properties.AfterProperties["Title"] = "Plan";

            AssertRecord(Records(() => Receiver<ListItemEvent>().ItemUpdating(properties)), operation, "Document", details);
        }

        /// <summary>
        /// For ListDeleted the template id decides the object type, not BaseType: 119 gives
        /// Document Library on a GenericList, and 100 gives List on a DocumentLibrary. A TemplateId
        /// of -1 on ListAdded means a restore from the recycle bin.
        /// </summary>
        [Theory]
        [InlineData("FieldAdded", SPBaseType.GenericList, 100, "Column Added", "List", "[Tasks List] Column Added: Priority")]
        [InlineData("FieldDeleted", SPBaseType.DocumentLibrary, 101, "Column Deleted", "Document Library", "[Tasks Document Library] Column Deleted: Priority")]
        [InlineData("ListAdded", SPBaseType.GenericList, 100, "Added", "List", "[List] Added: Tasks")]
        [InlineData("ListAdded", SPBaseType.DocumentLibrary, 101, "Added", "Document Library", "[Document Library] Added: Tasks")]
        [InlineData("ListAdded", SPBaseType.DocumentLibrary, -1, "Restored from Recyle Bin", "Document Library", "[Document Library] Restored from: Recyle bin")]
        [InlineData("ListAdded", SPBaseType.GenericList, -1, "Restored from Recyle Bin", "List", "[List] Restored from: Recyle bin")]
        [InlineData("ListDeleted", SPBaseType.GenericList, 119, "Deleted", "Document Library", "[Document Library] Deleted: Tasks")]
        [InlineData("ListDeleted", SPBaseType.DocumentLibrary, 100, "Deleted", "List", "[List] Deleted: Tasks")]
        public void ListEventsWriteTheirRecord(string eventName, SPBaseType list, int templateId, string operation, string objectType, string details)
        {
            var properties = new SPListEventProperties
            {
                EventType = (SPEventReceiverType)Enum.Parse(typeof(SPEventReceiverType), eventName),
                List = new SPList { BaseType = list, Title = "Tasks" }, Web = new SPWeb { Title = "Team" }, WebUrl = "http://sp/team",
                UserDisplayName = "Ann Lee", FieldName = "Priority", ListTitle = "Tasks", TemplateId = templateId,
            };
            ListEvent receiver = Receiver<ListEvent>();

            AssertRecord(Records(() => typeof(ListEvent).GetMethod(eventName).Invoke(receiver, new object[] { properties })), operation, objectType, details);
        }

        /// <summary>
        /// The parent web is titled "Root" and the content database "WSS_Content"; both show up in
        /// the records.
        /// </summary>
        private static SPWebEventProperties Web(SPEventReceiverType type)
        {
            return new SPWebEventProperties
            {
                EventType = type, UserDisplayName = "Ann Lee", FullUrl = "http://sp/team", NewServerRelativeUrl = "/projects/team",
                Web = new SPWeb
                {
                    Title = "Team", Url = "http://sp/team", ParentWeb = new SPWeb { Title = "Root", Url = "http://sp" },
                    Site = new SPSite { ContentDatabase = new SPContentDatabase { Name = "WSS_Content" } },
                },
            };
        }

        /// <summary>
        /// SNAME is the parent web's title for WebDeleting and the web's own title for the other
        /// two events.
        /// </summary>
        [Theory]
        [InlineData("SiteDeleting", "Deleted", "Site Collection", "[Site Collection] Deleted: Team", "Team")]
        [InlineData("WebDeleting", "Deleted", "Site", "[Site] Deleted: Team", "Root")]
        [InlineData("WebMoving", "Moved", "Site Content and Structure", "[Team] Moved<SLASH_R><SLASH_N> From: http://sp/team<SLASH_R><SLASH_N> To: /projects/team", "Team")]
        public void WebEventsWriteTheirRecord(string eventName, string operation, string objectType, string details, string site)
        {
            SPWebEventProperties properties = Web((SPEventReceiverType)Enum.Parse(typeof(SPEventReceiverType), eventName));
            WebEvents receiver = Receiver<WebEvents>();

            string[] records = Records(() => typeof(WebEvents).GetMethod(eventName).Invoke(receiver, new object[] { properties }));

            AssertRecord(records, operation, objectType, details);
            Assert.Equal(site, Tag(records[0], "SNAME"));
        }

        [Fact]
        public void WebAddingWritesTheTaggedRecordWithTheClientAddress()
        {
            SPWebEventProperties properties = Web(SPEventReceiverType.WebAdding);

            string[] records = Records(() => Receiver<WebEvents>().WebAdding(properties));

            Assert.Single(records);
            // BURL holds the content database's ToString text and AURL holds NewServerRelativeUrl.
            Assert.StartsWith("<OPT>WebAdding</OPT><BURL>SPContentDatabase Name=WSS_Content</BURL><AURL>/projects/team</AURL><UN>Ann Lee</UN>", records[0]);
            Assert.EndsWith("<SITENAME>Team</SITENAME><SURL>http://sp/team</SURL><DETAILS>/projects/team</DETAILS><IP>127.0.0.1</IP>", records[0]);
        }

        [Fact]
        public void TheExamplePlaysSharePointFromItsCommandLine()
        {
            string output = "";
            // The child process is run inside the Records lambda, so the folder diff covers the
            // files it writes. "UserDisplayName=Ann Lee" is quoted so that mono passes it on as
            // one argument.
            string[] records = Records(() => output = Processes.Run(Processes.Mono(Processes.Program("002_SelviBex/example", "SelviBex.Example.exe"),
                "ItemAdded List.BaseType=DocumentLibrary ListItem.Name=Plan.docx ListItem.ParentList.Title=Docs Web.Title=Team WebUrl=http://sp/team \"UserDisplayName=Ann Lee\" AfterUrl=Docs/Plan.docx")));

            Assert.Contains("ListItemEvent.ItemAdded handled", output);
            AssertRecord(records, "Added", "Document", "[Document] Added: Plan.docx");
            // Only ListItem.ParentList.Title is given ("Docs"), and LOCATION comes out as WebUrl +
            // "/Docs".
            Assert.Equal("http://sp/team/Docs", Tag(records[0], "LOCATION"));
        }

        [Theory]
        [InlineData("WorkflowStarting")]
        [InlineData("WorkflowStarted")]
        [InlineData("WorkflowPostponed")]
        [InlineData("WorkflowCompleted")]
        public void TheExampleHandsWorkflowEventsToTheWorkflowReceiver(string eventName)
        {
            // Only the event name is passed; the example must find the handler on WorkFlow by name
            // alone and print "WorkFlow.<event> handled".
            string output = Processes.Run(Processes.Mono(Processes.Program("002_SelviBex/example", "SelviBex.Example.exe"), eventName));

            Assert.Contains("WorkFlow." + eventName + " handled", output);
        }
    }
}
