// A plain stand-in for SharePoint's server object model, which can't run here. It holds only the
// types and members that 002_SelviBex uses. The host (here the example) sets the properties; the
// receiver base classes do nothing. Members the host leaves unset stay null, as SharePoint leaves them.
using System.Collections;
using System.Collections.Specialized;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Gives the receivers the SharePoint types they compile against: three enums, plain classes
    /// with settable properties linked through ParentList, ParentWeb and Site, one event-properties
    /// class for each of the four receiver kinds, and four receiver base classes of empty virtual
    /// handlers. Two ToString overrides shape text the receivers can write: SPList gives its Title,
    /// and SPContentDatabase gives "SPContentDatabase Name=" followed by its Name.
    /// </summary>
    public enum SPEventReceiverType
    {
        /// <summary>
        /// Members here are numbered from 0 in the order written, unlike SharePoint, where
        /// ItemAdding is 1 and ItemAdded is 10001; Program.Set and the tests convert these values
        /// by name only, so only the names matter to them.
        /// </summary>
        ItemAdding, ItemUpdating, ItemDeleting, ItemCheckingIn, ItemCheckingOut, ItemUncheckingOut,
        ItemAttachmentAdding, ItemAttachmentDeleting, ItemFileMoving, ItemAdded, ItemUpdated, ItemDeleted,
        ItemCheckedIn, ItemCheckedOut, ItemUncheckedOut, ItemAttachmentAdded, ItemAttachmentDeleted,
        ItemFileMoved, ItemFileConverted, ContextEvent,
        FieldAdding, FieldAdded, FieldDeleting, FieldDeleted, FieldUpdating, FieldUpdated,
        ListAdding, ListAdded, ListDeleting, ListDeleted,
        SiteDeleting, SiteDeleted, WebDeleting, WebDeleted, WebMoving, WebMoved, WebAdding, WebProvisioned,
        WorkflowStarting, WorkflowStarted, WorkflowPostponed, WorkflowCompleted,
    }

    public enum SPBaseType
    {
        GenericList, DocumentLibrary, Unused, DiscussionBoard, Survey, Issue,
    }

    public enum SPFileSystemObjectType
    {
        Invalid = -1, File, Folder, Web,
    }

    public class SPContentDatabase
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return "SPContentDatabase Name=" + Name;
        }
    }

    public class SPSite
    {
        public SPContentDatabase ContentDatabase { get; set; }
    }

    public class SPWeb
    {
        public string Title { get; set; }

        public string Url { get; set; }

        public SPWeb ParentWeb { get; set; }

        public SPSite Site { get; set; }
    }

    public class SPList
    {
        public SPBaseType BaseType { get; set; }

        public string Title { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }

    public class SPContentType
    {
        public string Name { get; set; }
    }

    public class SPListItem
    {
        public string Name { get; set; }

        public string Title { get; set; }

        public string DisplayName { get; set; }

        public SPList ParentList { get; set; }

        public SPFileSystemObjectType FileSystemObjectType { get; set; }

        public SPContentType ContentType { get; set; }
    }

    /// <summary>Column values by internal name, enumerated as DictionaryEntry in the order set.</summary>
    public class SPItemEventDataCollection : IEnumerable
    {
        private readonly OrderedDictionary values = new OrderedDictionary();

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public IEnumerator GetEnumerator()
        {
            return values.GetEnumerator();
        }
    }

    public class SPEventPropertiesBase
    {
        public SPEventReceiverType EventType { get; set; }
    }

    public class SPItemEventProperties : SPEventPropertiesBase
    {
        public SPList List { get; set; }

        public SPListItem ListItem { get; set; }

        public SPWeb Web { get; set; }

        public string WebUrl { get; set; }

        public string UserDisplayName { get; set; }

        public string BeforeUrl { get; set; }

        public string AfterUrl { get; set; }

        public SPItemEventDataCollection AfterProperties { get; } = new SPItemEventDataCollection();

        public SPItemEventDataCollection BeforeProperties { get; } = new SPItemEventDataCollection();
    }

    public class SPListEventProperties : SPEventPropertiesBase
    {
        public SPList List { get; set; }

        public SPWeb Web { get; set; }

        public string WebUrl { get; set; }

        public string UserDisplayName { get; set; }

        public string FieldName { get; set; }

        public string ListTitle { get; set; }

        public int TemplateId { get; set; }
    }

    public class SPWebEventProperties : SPEventPropertiesBase
    {
        public SPWeb Web { get; set; }

        public string UserDisplayName { get; set; }

        public string FullUrl { get; set; }

        public string NewServerRelativeUrl { get; set; }

        public string ServerRelativeUrl { get; set; }

        public string RedirectUrl { get; set; }
    }

    public class SPItemEventReceiver
    {
        public virtual void ItemAdding(SPItemEventProperties properties) { }
        public virtual void ItemUpdating(SPItemEventProperties properties) { }
        public virtual void ItemDeleting(SPItemEventProperties properties) { }
        public virtual void ItemCheckingIn(SPItemEventProperties properties) { }
        public virtual void ItemCheckingOut(SPItemEventProperties properties) { }
        public virtual void ItemUncheckingOut(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentAdding(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentDeleting(SPItemEventProperties properties) { }
        public virtual void ItemFileMoving(SPItemEventProperties properties) { }
        public virtual void ItemAdded(SPItemEventProperties properties) { }
        public virtual void ItemUpdated(SPItemEventProperties properties) { }
        public virtual void ItemDeleted(SPItemEventProperties properties) { }
        public virtual void ItemCheckedIn(SPItemEventProperties properties) { }
        public virtual void ItemCheckedOut(SPItemEventProperties properties) { }
        public virtual void ItemUncheckedOut(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentAdded(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentDeleted(SPItemEventProperties properties) { }
        public virtual void ItemFileMoved(SPItemEventProperties properties) { }
        public virtual void ItemFileConverted(SPItemEventProperties properties) { }
        public virtual void ContextEvent(SPItemEventProperties properties) { }
    }

    public class SPListEventReceiver
    {
        public virtual void FieldAdding(SPListEventProperties properties) { }
        public virtual void FieldAdded(SPListEventProperties properties) { }
        public virtual void FieldDeleting(SPListEventProperties properties) { }
        public virtual void FieldDeleted(SPListEventProperties properties) { }
        public virtual void FieldUpdating(SPListEventProperties properties) { }
        public virtual void FieldUpdated(SPListEventProperties properties) { }
        public virtual void ListAdding(SPListEventProperties properties) { }
        public virtual void ListAdded(SPListEventProperties properties) { }
        public virtual void ListDeleting(SPListEventProperties properties) { }
        public virtual void ListDeleted(SPListEventProperties properties) { }
    }

    public class SPWebEventReceiver
    {
        public virtual void SiteDeleting(SPWebEventProperties properties) { }
        public virtual void SiteDeleted(SPWebEventProperties properties) { }
        public virtual void WebDeleting(SPWebEventProperties properties) { }
        public virtual void WebDeleted(SPWebEventProperties properties) { }
        public virtual void WebMoving(SPWebEventProperties properties) { }
        public virtual void WebMoved(SPWebEventProperties properties) { }
        public virtual void WebAdding(SPWebEventProperties properties) { }
        public virtual void WebProvisioned(SPWebEventProperties properties) { }
    }
}

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowEventProperties : SPEventPropertiesBase
    {
    }

    public class SPWorkflowEventReceiver
    {
        public virtual void WorkflowStarting(SPWorkflowEventProperties properties) { }
        public virtual void WorkflowStarted(SPWorkflowEventProperties properties) { }
        public virtual void WorkflowPostponed(SPWorkflowEventProperties properties) { }
        public virtual void WorkflowCompleted(SPWorkflowEventProperties properties) { }
    }
}

// The receivers' files have usings of these namespaces; nothing in them is used.
namespace Microsoft.SharePoint.Security
{
    public sealed class SharePointPermissionAttribute : System.Attribute
    {
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
    }
}
