/*
 * Audits SharePoint list and document-library item events. Each synchronous "-ing" handler stores
 * the requesting client's IP in a static field. The "-ed" handlers and ItemUpdating work out what
 * happened and pass pre-quoted values to Common.AddDataInTableSP_AUDIT0. Classification has two
 * stages: GetOperationName turns the event type and the before/after URLs into an intermediate
 * label, then LogListEvent maps that label to the stored operation, object type and details text.
 * ItemUpdating instead compares AfterProperties with BeforeProperties and sends each changed field
 * to LogListUpdateProperties, copy-source fields to logCopyUpdate, and version-less document
 * updates to LogRestoreEventData. Two further writers append tagged entries to a log file through
 * Common, and one method reads an audit table through SQL Server SMO.
 */
using System.Security.Permissions;
using System.ComponentModel;
using System.Web;
using System;
using System.Collections;
using Microsoft.SharePoint;
using System.Text;
using System.IO;
using System.Globalization;
using System.Data;
using Microsoft.SqlServer.Management.Smo;
namespace SelviBex.ListItemEvent
{    
    /// <summary>
    /// Event receiver whose handler overrides share no per-event state except clientIP; every other
    /// value is read from the SPItemEventProperties passed to each call.
    /// </summary>
    public class ListItemEvent : SPItemEventReceiver
    {
        /// <summary>
        /// Captured once when the receiver is constructed, so it is the HttpContext current at that
        /// moment. It is null when no web request is active, and then every later hContext.Request
        /// access throws and is swallowed by the handlers' catch blocks.
        /// </summary>
        private HttpContext hContext = null;
        /// <summary>
        /// Static, so one value is shared by every receiver instance and every event. The "-ing"
        /// handlers overwrite it, and LogListEventRenameProperties and LogRestoreData write
        /// whatever value was last stored as the IP tag.
        /// </summary>
        private static String clientIP = "";

        public ListItemEvent()
        {

            // HttpContext.Current is only populated on a thread serving a web request, which is
            // why the handlers read the IP inside try blocks.
            hContext = HttpContext.Current;
            
        }
        public override void ItemAdding(SPItemEventProperties properties)
        {
            // Only this handler clears the shared IP before reading it. If the read then fails,
            // the field stays empty instead of keeping an address from an earlier event.
            clientIP = "";
            try
            {
                // UserHostAddress is the remote client address of the current HTTP request; the
                // failure cases are a null hContext or a missing request.
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Builds three index-aligned lists: listProperties holds field names, newVal holds
        /// after-values and oldVal holds before-values. Entry j of each list describes the same
        /// field. It then decides, per field, whether to log a metadata change, a copy-source
        /// update, a restore, or a plain list event.
        /// </summary>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            try
            {
                // Unlike ItemAdding, clientIP is not cleared first, so a failed read leaves the
                // previous event's address in place.
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception ex)
            {
            }
            IEnumerator eAfter = properties.AfterProperties.GetEnumerator();
            ArrayList newVal = new ArrayList();
            ArrayList listProperties = new ArrayList();
            ArrayList oldVal = new ArrayList();
            // haverestore records whether vti_sourcecontrolversion appears in AfterProperties, and
            // haveDocstore whether vti_docstoreversion does. In a document library, an update
            // carrying neither is treated as a restore.
            bool haverestore = false;
            bool haveDocstore = false;
            while (eAfter.MoveNext())
            {
                DictionaryEntry entryAfter = (DictionaryEntry)eAfter.Current;
                // Keys containing "vti" are internal properties. Only the three named vti keys are
                // kept, and only when their value is non-empty; every other vti key is dropped.
                if (entryAfter.Key.ToString().Contains("vti"))
                {
                    if (entryAfter.Key.ToString() == "vti_sourcecontrolversion")
                    {
                        // The flag is set whenever the key is present, even if its value is empty
                        // and the field is not added to the lists.
                        haverestore = true;
                        
                            if (entryAfter.Value.ToString() != "")
                            {
                                newVal.Add(entryAfter.Value.ToString());
                                listProperties.Add(entryAfter.Key.ToString());
                            }
                    }
                    else if (entryAfter.Key.ToString() == "vti_docstoreversion")
                    {
                        haveDocstore = true;
                        if (entryAfter.Value.ToString() != "")
                        {
                            newVal.Add(entryAfter.Value.ToString());
                            listProperties.Add(entryAfter.Key.ToString());
                        }
                    }
                    else if (entryAfter.Key.ToString() == "vti_title")
                    {
                        if (entryAfter.Value.ToString() != "")
                        {
                            newVal.Add(entryAfter.Value.ToString());
                            listProperties.Add(entryAfter.Key.ToString());
                        }
                    }
                }
                else
                {
                    
                        // Ordinary fields are kept only when the key contains neither "wic" nor
                        // "ContentTypeId" and the value is non-empty. A field cleared to empty is
                        // therefore never recorded as a change.
                        if (!entryAfter.Key.ToString().Contains("wic") && !entryAfter.Key.ToString().Contains("ContentTypeId") && entryAfter.Value.ToString() != "")
                        {
                            // newVal and listProperties are always appended together, which keeps
                            // their indexes aligned for the comparison loop further down.
                            newVal.Add(entryAfter.Value.ToString());
                            listProperties.Add(entryAfter.Key.ToString());

                        }
                    
                }

            }
            if (newVal.Count > 0)
            {
                String updateColumn = listProperties[0].ToString();
                // Lists that are not document libraries carry no version keys, so both flags are
                // forced true. This sends them down the per-field comparison path and guarantees
                // LogRestoreEventData is never called for them from this method.
                if (properties.List.BaseType != SPBaseType.DocumentLibrary)
                {
                    haverestore = true;
                    haveDocstore = true;
                }
                // Restore detection: a document-library update with neither version key is logged
                // as a restore or update. With only vti_docstoreversion present, nothing is logged
                // on this branch and oldVal stays empty.
                if (haverestore == false)
                {
                    if (haveDocstore == false)
                    {
                        LogRestoreEventData(properties);
                    }
                }
                else
                {
                    // For each recorded field, scans BeforeProperties for the same key and appends
                    // its value. This keeps oldVal the same length as newVal and aligned with it
                    // index by index.
                    for (int i = 0; i < listProperties.Count; i++)
                    {
                        String pro = listProperties[i].ToString();
                        IEnumerator eBefore = properties.BeforeProperties.GetEnumerator();
                        int found = 0;
                        while (eBefore.MoveNext())
                        {
                            DictionaryEntry entryBefore = (DictionaryEntry)eBefore.Current;
                            String key = entryBefore.Key.ToString();

                            if (pro == key)
                            {
                                oldVal.Add(entryBefore.Value.ToString());
                                found = 1;
                            }
                            // Set on every iteration of the inner scan, so haveDocstore ends up
                            // false only when BeforeProperties has no entries at all. That is the
                            // only case that reaches the LogRestoreEventData call below.
                            haveDocstore = true;
                        }
                        // A field missing from BeforeProperties gets the two-character placeholder
                        // "" (two double quotes) as its old value. The pair then always differs
                        // from a non-empty new value and is logged as changed.
                        if (found == 0)
                        {
                            oldVal.Add("\"\"");
                        }
                    }
                    if (haveDocstore == false)
                    {
                        LogRestoreEventData(properties);

                    }
                    else
                    {

                        for (int i = 0; i < newVal.Count; i++)
                        {
                            try
                            {
                                string oldValue = oldVal[i].ToString();

                            }
                            catch (Exception ex)
                            {
                            }

                        }
                    }
                }
            }

            // No qualifying field changed (for example, only vti keys with empty values were
            // present), so the event is logged generically. LogListEvent maps "ItemUpdating"
            // through GetOperationName.
            if (newVal.Count == 0)
            {
                LogListEvent(properties);
            }
            else
            {
                // oldVal is only filled on the haverestore path, so restore-classified updates
                // skip the per-field logging entirely.
                if (oldVal.Count > 0)
                {
                    for (int j = 0; j < newVal.Count; j++)
                    {

                        // Unchanged values are logged only for the _CopySource field, which
                        // records that the document's copy link was refreshed. Any other unchanged
                        // field is ignored. A changed value of any field becomes a metadata-update
                        // entry.
                        if (newVal[j].ToString() == oldVal[j].ToString())
                        {
                            if (listProperties[j].ToString() == "_CopySource")
                            {
                                logCopyUpdate(properties, newVal[j].ToString(), oldVal[j].ToString(), listProperties[j].ToString()); ;
                            }
                        }
                        else
                        {
                            LogListUpdateProperties(properties, newVal[j].ToString(), oldVal[j].ToString(),listProperties[j].ToString());
                        }

                    }
                }
            }
           
        }

        /// <summary>
        /// ItemDeleting and the other synchronous handlers below only capture the client IP; the
        /// matching "-ed" handler does the logging.
        /// </summary>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            try
            {
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception ex)
            {
            }
        }

        public override void ItemCheckingIn(SPItemEventProperties properties)
        {           
            try
            {
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception ex)
            {
            }
        }

        public override void ItemCheckingOut(SPItemEventProperties properties)
        {
            try
            {
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception ex)
            {
            }
        }

        public override void ItemUncheckingOut(SPItemEventProperties properties)
        {
            try
            {
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception ex)
            {
            }
        }

        public override void ItemAttachmentAdding(SPItemEventProperties properties)
        {
            try
            {
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception ex)
            {
            }
        }

        public override void ItemAttachmentDeleting(SPItemEventProperties properties)
        {
            
            try
            {
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception ex)
            {
            }
        }

        public override void ItemFileMoving(SPItemEventProperties properties)
        {
            
            try
            {
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// ItemAdded also fires when master pages are added to a gallery. Those are recognised by
        /// the BeforeUrl text and skipped; every other case is logged by LogListEvent.
        /// </summary>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            try
            {
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception ex)
            {
            }
            String Url = "";
            String burl = "";
                try
                {
                    // ToString on a null URL throws and the catch leaves burl as "", so a missing
                    // BeforeUrl behaves like an empty one in the checks below.
                    burl = properties.BeforeUrl.ToString();
                }
                catch (Exception ex)
                {
                }
                try
                {
                    Url = properties.AfterUrl.ToString();
                }
                catch (Exception ex)
                {
                }
            // Substring match on the three master page file names. Any BeforeUrl containing one of
            // these names, in any folder, ends the handler without logging.
            if (burl.Contains("default.master"))
            {
                return;
            }
                else if (burl.Contains("minimal.master"))
                {
                    return;
                    
                }else if (burl.Contains("v4.master"))
                {
                    return;
                }
                else if (Url == "")
                {
                    if (burl == "")
                    {
                        LogListEvent(properties);
                    }
                    else
                    {
                        LogListEvent(properties);
                    }
                }
                else
                {
                    LogListEvent(properties);
                }

        }

        public override void ItemUpdated(SPItemEventProperties properties)
        {      
            
            try
            {
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A delete is logged only for document libraries, and only when both URLs are present and
        /// differ. GetOperationName then labels it "Document Moved" or "Folder Moved". A null
        /// AfterUrl or identical URLs produce no entry.
        /// </summary>
        public override void ItemDeleted(SPItemEventProperties properties)
        {
            if (properties.List.BaseType == SPBaseType.DocumentLibrary && properties.BeforeUrl != null)
            {
                if (properties.AfterUrl == null)
                {

                }
                else
                {
                    if (properties.BeforeUrl == properties.AfterUrl)
                    {

                    }
                    else
                    {
                        LogListEvent(properties);
                    }
                }
            }

        }

        public override void ItemCheckedIn(SPItemEventProperties properties)
        {
            
            LogListEvent(properties);
        }

        public override void ItemCheckedOut(SPItemEventProperties properties)
        {
            LogListEvent(properties);
        }

        public override void ItemUncheckedOut(SPItemEventProperties properties)
        {
            LogListEvent(properties);
        }

        public override void ItemAttachmentAdded(SPItemEventProperties properties)
        {
            LogListEvent(properties);
        }

        public override void ItemAttachmentDeleted(SPItemEventProperties properties)
        {
            LogListEvent(properties);
        }

        /// <summary>
        /// Compares only the final path segment. Example: "Docs/a.docx" to "Docs/Sub/a.docx" keeps
        /// the name "a.docx" and is logged as a move by LogListEvent, while "Docs/a.docx" to
        /// "Docs/b.docx" is logged as a rename by LogListEventRenameData.
        /// </summary>
        public override void ItemFileMoved(SPItemEventProperties properties)
        {
            String afterFileName = GetFileName(properties.AfterUrl.ToString());
            String beforeFileName = GetFileName(properties.BeforeUrl.ToString());
            if (afterFileName == beforeFileName)
            {
                LogListEvent(properties);
            }
            else
            {
                LogListEventRenameData(properties);
            }
        }

        public override void ItemFileConverted(SPItemEventProperties properties)
        {
            LogListEvent(properties);
        }

        /// <summary>
        /// ContextEvent has no case in GetOperationName or LogListEvent, so it reaches
        /// LogListEvent's fallback branch with its raw event type name as the operation.
        /// </summary>
        public override void ContextEvent(SPItemEventProperties properties)
        {
            LogListEvent(properties);
        }

        /// <summary>
        /// Produces a single-quoted literal with embedded single quotes doubled, and treats null as
        /// empty. Example: O'Neil becomes 'O''Neil', and null becomes ''. Every value passed to
        /// Common.AddDataInTableSP_AUDIT0 is expected in this quoted form, which is why the
        /// constant "'null'" appears at call sites.
        /// </summary>
        private static String Quote(String value)
        {
            return "'" + (value == null ? "" : value.Replace("'", "''")) + "'";
        }

        /// <summary>
        /// Returns the text after the last "/", or the whole string when there is none: LastIndexOf
        /// gives -1, so Remove(0, 0) removes nothing. Example: "Docs/Sub/a.docx" gives "a.docx". A
        /// null argument throws.
        /// </summary>
        private String GetFileName(String str)
        {
            int lastIndex = str.LastIndexOf("/");
            String lastString = str.Remove(0, lastIndex + 1);
            return lastString;
        }

        /// <summary>
        /// Unlike GetFileName, this keeps the leading slash of the last segment, and passes null
        /// through. Example: "Docs/Sub/a.docx" gives "/a.docx". Callers either show the result as
        /// is or strip the slashes themselves.
        /// </summary>
        String GetDocName(string strValue)
        {
            if (strValue == null)
            {
                return strValue;
            }
            int iPosition = strValue.LastIndexOf("/");
            if (iPosition < 0)
            {
                return strValue;
            }
            string str = strValue.Remove(0, iPosition);
            return str;
        }

        /// <summary>
        /// Writes a rename or update audit row for an item moved within a document library, or an
        /// update row for a list item. Each property read is wrapped separately, so any field that
        /// cannot be read keeps its default of the text "null" or "".
        /// </summary>
        private void LogListEventRenameData(SPItemEventProperties properties)
        {
            String vPermName = "null";
            String vFile_Name = "null";
            String vListPath = "null";
            String UserName = "null";
            String datetimestar = "";
            String vSite_Name = "null";
            String vUserGroupName = "null";
            String documentName = "null";
            String vSite_Path = "null";
            String listTitle = "null";
            String DocName = "";
            String Docpath = "";
            String vOperation = "null";
            String vObjectType = "";

            // The timestamp is taken before any property reads, so it marks the start of logging
            // rather than the point of the write.
            datetimestar = Common.GetTime();

            try
            {
                vFile_Name = properties.ListItem.Name;
            }
            catch (Exception ex)
            {

            }

            try
            {
                listTitle = properties.ListItem.ParentList.ToString();

            }
            catch (Exception ex)
            {

            }

            try
            {
                UserName = properties.UserDisplayName.ToString();
                // UserName is quoted only when the display name is read successfully. On failure
                // the raw text null (without quotes) is what reaches the audit call.
                UserName = Quote(UserName);

            }
            catch (Exception ex)
            {

            }
            try
            {
                vSite_Path = properties.WebUrl;
            }
            catch (Exception ex)
            {

            }
            try
            {
                vSite_Name = properties.Web.Title.ToString();

            }
            catch (Exception ex)
            {

            }
            try
            {
                // Searches AfterProperties for the Title field; the first match is kept and the
                // loop ends. Without a Title key, documentName stays "null".
                IEnumerator eAfter = properties.AfterProperties.GetEnumerator();
                while (eAfter.MoveNext())
                {
                    DictionaryEntry entryAfter = (DictionaryEntry)eAfter.Current;
                    if (entryAfter.Key.ToString() == "Title")
                    {

                        documentName = entryAfter.Value.ToString();
                        break;
                    }

                }
            }
            catch (Exception ex)
            {

            }
            try
            {
                DocName = properties.BeforeUrl;
            }
            catch (Exception ex)
            {

            }
            try
            {
                Docpath = properties.AfterUrl;
            }
            catch (Exception ex)
            {

            }
            try
            {
                vOperation = properties.EventType.ToString();
                // This label is what gets stored when the document-library branch below finds an
                // empty BeforeUrl. For ItemFileMoved that is "Document Moved" or "Folder Moved".
                vOperation = GetOperationName(vOperation, properties);
            }
            catch (Exception ex)
            {
            }
            String Details = "null";
            if (properties.List.BaseType == SPBaseType.DocumentLibrary)
            {
                // The rename test needs a non-empty BeforeUrl. When it is empty, vOperation keeps
                // the GetOperationName label, vObjectType stays "", Details stays "null", and
                // vListPath stays "null".
                if (DocName != "")
                {
                    if (DocName != Docpath)
                    {
                        if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                        {
                            vOperation = "Renamed" ;
                            vObjectType = "Document";
                            // Shows both the old and the new last path segment with their leading
                            // slash, split by the <SLASH_R><SLASH_N> marker. Example:
                            // "Docs/a.docx" to "Docs/b.docx" gives "From: /a.docx" and "TO:
                            // /b.docx".
                            Details = "[Document] Renamed:<SLASH_R><SLASH_N> From: " + GetDocName(DocName) + "<SLASH_R><SLASH_N> TO: " + GetDocName(Docpath);
                        }
                        else
                        {
                            vOperation = "Renamed";
                            vObjectType = "Folder";
                            Details = "[Folder] Renamed:<SLASH_R><SLASH_N> From: " + GetDocName(DocName) + "<SLASH_R><SLASH_N> TO: " + GetDocName(Docpath);
                        }

                    }
                    else if (DocName == Docpath)
                    {
                        if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                        {
                            vOperation = "Updated";
                            vObjectType = "Document";
                            Details = "[Document] Updated: " + vFile_Name;
                        }
                        else
                        {
                            vOperation = "Updated";
                            vObjectType = "Folder";
                            Details = "[Folder] Updated: " + vFile_Name;
                        }

                    }
                    vListPath = vSite_Path + "/" + listTitle;

                }
            }
            else
            {
                vOperation = "Updated";
                vObjectType = "List Item";
                // For list items, the Title field stands in for the file name, so the logged name
                // and path come from the item's title rather than its URL.
                DocName = listTitle + "/" + documentName;
                vFile_Name = documentName;
                vListPath = vSite_Path + "/" + listTitle;
                Details = "[List Item] Updated: " + vFile_Name;
            }

            vOperation = Quote(vOperation);
            vFile_Name = Quote(vFile_Name);
            vListPath = Quote(vListPath);
            vObjectType = Quote(vObjectType);
            if (Details != null)
            {
                Details = Quote(Details);
            }
            vSite_Path = Quote(vSite_Path);
            // vPermName and vUserGroupName are passed as the unquoted text null, and vSite_Name is
            // passed unquoted, while the other text values were quoted just above. The last
            // argument is the quoted constant 'null'.
            Common.AddDataInTableSP_AUDIT0(vFile_Name, vListPath, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, Details, "'null'");
        }

        /// <summary>
        /// File-based counterpart of LogListEventRenameData. It appends one tagged entry (OPT,
        /// BURL, AURL, UN, TIME, SITENAME, SURL, DETAILS, IP, in that order) to the file path
        /// Common derives from the log time.
        /// </summary>
        private void LogListEventRenameProperties(SPItemEventProperties properties)
        {
            String DocName = "";
            String Docpath = "";
            String username = "";
            String webName = "";
            String webURL = "";
            String strOperation = "";
            String listTitle = "";
            String DocumentName = "";
            // ClearCachedData makes the current culture be read afresh. In the custom format
            // below, ":" is replaced by that culture's time separator.
            CultureInfo.CurrentCulture.ClearCachedData();
            string vYear = System.DateTime.Now.Year.ToString();
            string vMonth = System.DateTime.Now.Month.ToString();
            string vDay = System.DateTime.Now.Day.ToString();
            string vHour = System.DateTime.Now.ToString(" HH:mm:ss");
            // Month and day are written without zero padding, in month/day/year order followed by
            // a space and a 24-hour time. For example, the ninth of March at 14:05:09 gives "3/9/"
            // + year + " 14:05:09".
            string vLog_Time = vMonth + "/" + vDay + "/" + vYear + vHour;
            string vLog_File_Path = Common.CreateFilePath(vLog_Time);

            try
            {
                DocName = properties.BeforeUrl;
            }
            catch (Exception ex)
            {
                
            }


            try
            {
                Docpath = properties.AfterUrl;
            }
            catch (Exception ex)
            {
               
            }



            try
            {
                username = properties.UserDisplayName;
            }
            catch (Exception ex)
            {

            }

            try
            {
                webURL = properties.WebUrl;
            }
            catch (Exception ex)
            {

            }

            try
            {
                strOperation = properties.EventType.ToString();
            }
            catch (Exception ex)
            {

            }

            try
            {
                String vItem_Name = properties.ListItem.Name;
            }
            catch (Exception ex)
            {

            }

            try
            {
                listTitle = properties.ListItem.ParentList.ToString();
            }
            catch (Exception ex)
            {

            }

            try
            {
                webName = properties.Web.Title.ToString();
            }
            catch (Exception ex)
            {

            }

            try
            {
                IEnumerator eAfter = properties.AfterProperties.GetEnumerator();
                while (eAfter.MoveNext())
                {
                    DictionaryEntry entryAfter = (DictionaryEntry)eAfter.Current;
                    if (entryAfter.Key.ToString() == "Title")
                    {

                        DocumentName = entryAfter.Value.ToString();
                        break;
                    }

                }
            }
            catch (Exception ex)
            {

            }

            string Details = "";
            // Opens the log file in append mode with UTF-16 (Encoding.Unicode), creating it if
            // absent. The writer is closed at the end of the method; an exception between here and
            // there leaves it open.
            StreamWriter fileStream = new StreamWriter(vLog_File_Path, true, Encoding.Unicode);
            if (properties.List.BaseType == SPBaseType.DocumentLibrary)
            {
                if (DocName != "")
                {
                    if (DocName != Docpath)
                    {
                        if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                        {
                            Common.WriteStringToFIleWithTag(fileStream, "OPT","Document Rename");
                        }
                        else
                        {
                            Common.WriteStringToFIleWithTag(fileStream, "OPT", "Folder Rename");
                        }

                    }
                    else if (DocName == Docpath)
                    {
                        if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                        {
                            Common.WriteStringToFIleWithTag(fileStream, "OPT", "Document Update");
                        }
                        else
                        {
                            Common.WriteStringToFIleWithTag(fileStream, "OPT", "Folder Update");
                        }

                    }

                }
                else
                {
                    // With an empty BeforeUrl, the raw event type name is written as the
                    // operation, without the GetOperationName mapping.
                    Common.WriteStringToFIleWithTag(fileStream, "OPT", strOperation);
                }
                Common.WriteStringToFIleWithTag(fileStream, "BURL", DocName);
                Common.WriteStringToFIleWithTag(fileStream, "AURL", Docpath);

            }
            else
            {
                Common.WriteStringToFIleWithTag(fileStream, "OPT", "Listitem Updated");
                DocName = listTitle + "/" + DocumentName;
                Common.WriteStringToFIleWithTag(fileStream, "BURL", DocName);
                Common.WriteStringToFIleWithTag(fileStream, "AURL", Docpath);
            }
            Common.WriteStringToFIleWithTag(fileStream, "UN", username);
            Common.WriteStringToFIleWithTag(fileStream, "TIME", vLog_Time);
            Common.WriteStringToFIleWithTag(fileStream, "SITENAME", webName);
            Common.WriteStringToFIleWithTag(fileStream, "SURL", webURL);
            // Details is never assigned after its initialisation, so the DETAILS tag is always
            // written with empty text.
            Common.WriteStringToFIleWithTag(fileStream, "DETAILS", Details);
            // Writes the shared static IP captured by the most recent "-ing" handler on any
            // instance.
            Common.WriteStringToFIleWithTag(fileStream, "IP", clientIP);
            fileStream.Close();
        }

        /// <summary>
        /// Logs a "Copy Updated" row when a document's _CopySource field is unchanged. It is called
        /// from ItemUpdating only when new and old values are equal. Items that are not files, or
        /// any other column, return without writing.
        /// </summary>
        private void logCopyUpdate(SPItemEventProperties properties, String newValue, String oldValue, String column)
        {
            String vFile_Name = "null";
            String vPermName = "null";
            String vUserGroupName = "null";
            String UserName = "null";
            String datetimestar = "";
            String vSite_Name = "null";
            String documentName = "null";
            String vSite_Path = "null";
            String listTitle = "null";
            String SiteUrl = "null";
            String vDetailsValue = "null";
            String vObjectType = "";

            datetimestar = Common.GetTime();

            try
            {
                UserName = properties.UserDisplayName.ToString();
                UserName = Quote(UserName);
            }
            catch (Exception ex)
            {
            }
            
            try
            {
                vSite_Path = properties.WebUrl;
            }
            catch (Exception ex)
            {
            }
            try
            {
                vSite_Name = properties.Web.Title.ToString();
            }
            catch (Exception ex)
            {
            }

            String Burl = "";
            String Aurl = "";
            String vItem_Name = "";
            try
            {
                Burl = properties.BeforeUrl.ToString();
            }
            catch (Exception ex)
            {

            }
            try
            {
                Aurl = properties.AfterUrl.ToString();
            }
            catch (Exception ex)
            {
            }

            try
            {
                vItem_Name = properties.ListItem.Name;

            }
            catch (Exception ex)
            {

            }

            try
            {
                listTitle = properties.ListItem.ParentList.ToString();
            }
            catch (Exception ex)
            {

            }

            try
            {
                documentName = properties.ListItem.DisplayName.ToString();
            }
            catch (Exception ex)
            {

            }
            String vOperation = "null";
            
            if (properties.ListItem.FileSystemObjectType.ToString() == "File")
            {
                if (column == "_CopySource")
                {
                    vFile_Name = vItem_Name;
                    newValue = newValue.Replace("/" + vFile_Name, "");
                    // Strips "/" plus the item name from the after URL to leave the folder.
                    // Example: AfterUrl "Docs/Sub/a.docx" with name "a.docx" gives "Docs/Sub", and
                    // Burl becomes the web URL + "/Docs/Sub".
                    String folderUrl = Aurl.Replace("/" + vFile_Name, "");
                    vDetailsValue = "[Document] Copy Updated: " + vFile_Name;
                    vOperation = "Copy Updated";
                    vObjectType = "Document";
                    Burl = vSite_Path + "/" + folderUrl;
                }
            }
            // vOperation is only set in the branch above, so any other item type or column ends
            // here without writing.
            if (vOperation == "null" || vOperation == "")
            {
                return;
            }
            vOperation = Quote(vOperation);
            if (vFile_Name != null)
            {
                vFile_Name = Quote(vFile_Name);
            }

            if (Burl != null)
            {
                Burl = Quote(Burl);
            }
            if (vDetailsValue != null)
            {
                vDetailsValue = Quote(vDetailsValue);
            }

            vSite_Path = Quote(vSite_Path);
            vObjectType = Quote(vObjectType);
            // SiteUrl is never changed from its default, so the last argument is the quoted
            // constant 'null'.
            SiteUrl = "'" + SiteUrl + "'";
            if (vFile_Name != "null")
            {
                Common.AddDataInTableSP_AUDIT0(vFile_Name, Burl, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, vDetailsValue, SiteUrl);
            }
        }

        /// <summary>
        /// Logs one changed field from ItemUpdating. Its inputs are the field name and its old and
        /// new values, already known to differ. The method picks an operation, object type, folder
        /// URL (Burl) and details text from the value content, the after URL and the item name, and
        /// writes a row only if an operation was chosen.
        /// </summary>
        private void LogListUpdateProperties(SPItemEventProperties properties, String newValue, String oldValue,String column)
        {

            String vFile_Name = "null";
            String vPermName = "null";
            String vUserGroupName = "null";
            String UserName = "null";
            String datetimestar = "";
            String vSite_Name = "null";
            String documentName = "null";
            String vSite_Path = "null";
            String listTitle = "null";
            String SiteUrl = "null";
            String vDetailsValue = "";

            // Starts true, so only the branch that calls IsNotHealthAlert can suppress logging
            // through it.
            Boolean notHealthAlert = true;
            datetimestar = Common.GetTime();

            try
            {
                UserName = properties.UserDisplayName.ToString();
                UserName = Quote(UserName);
            }
            catch (Exception ex)
            {

            }
            
            try
            {
                vSite_Path = properties.WebUrl;
            }
            catch (Exception ex)
            {
            }
            try
            {
                vSite_Name = properties.Web.Title.ToString();
            }
            catch (Exception ex)
            {
            }

            String Burl = "";
            String Aurl = "";
            String vItem_Name = "";
            try
            {
                Burl = properties.BeforeUrl.ToString();
            }
            catch (Exception ex)
            {
            }
            try
            {
                Aurl = properties.AfterUrl.ToString();
            }
            catch (Exception ex)
            {
            }

            try
            {
                vItem_Name = properties.ListItem.Name;

            }
            catch (Exception ex)
            {

            }

            try
            {
                listTitle = properties.ListItem.ParentList.ToString();

            }
            catch (Exception ex)
            {

            }

            try
            {
                documentName = properties.ListItem.DisplayName.ToString();
            }
            catch (Exception ex)
            {

            }
            String vOperation = "";
            String vObjectType = "";
            // vSite_Name is "null" when the web title read failed, and that is not empty. Only a
            // web with an empty title skips classification, and then no row is written because
            // vOperation stays "".
            if (vSite_Name != "")
            {
                String values = oldValue + " " + newValue;
                // Values containing "Value : <div" are treated as rich-text field content and
                // logged as a plain update. This test runs before the "_catalogs" filter, so it
                // applies to gallery items as well.
                if (values.Contains("Value : <div"))
                {

                    if (properties.List.BaseType == SPBaseType.DocumentLibrary)
                    {
                        vOperation = "Updated";
                        vObjectType = "Document";
                        vFile_Name = vItem_Name;
                        // For document libraries, the after URL itself is used as the location,
                        // file name included.
                        Burl = Aurl;
                        vDetailsValue = "[" + column + "] Updated <SLASH_R><SLASH_N> From: " + oldValue + " <SLASH_R><SLASH_N> To: " + newValue;
                    }
                    else
                    {
                        vOperation = "Updated";
                        vObjectType = "List Item";
                        vFile_Name = documentName;
                        Burl = vSite_Path + "/Lists/" + Burl;
                        Burl = Burl.Replace("/" + vFile_Name, "");

                        vDetailsValue = "[" + column + "] Updated <SLASH_R><SLASH_N> From: " + oldValue + " <SLASH_R><SLASH_N> To: " + newValue;
                    }
                }
                else if (!Aurl.Contains("_catalogs"))
                {
                    // An empty after URL means the read failed or returned null. Such items are
                    // then recognised by their name, which separates "Site Content and Structure"
                    // copy and move job entries from ordinary list items.
                    if (Aurl == "")
                    {
                        if (vItem_Name == "Site Content and Structure: Copy")
                        {
                            if (newValue.Contains("Operation to Copy"))
                            {
                                vOperation = "Copied";
                                vObjectType = "Site Content and Structure";
                                String webapp = vSite_Path;
                                Boolean isHttp = true;
                                if (webapp.Contains("https://"))
                                {
                                    isHttp = false;
                                }
                                webapp = webapp.Replace("http://", "");
                                webapp = webapp.Replace("https://", "");
                                int generecIndex = webapp.IndexOf("/", 0);
                                if (generecIndex > 0)
                                {
                                    webapp = webapp.Substring(0, generecIndex);
                                }
                                if (isHttp == true)
                                {
                                    webapp = "http://" + webapp;
                                }
                                else
                                {
                                    webapp = "https://" + webapp;
                                }
                                // The job's new value is expected to read "Operation to Copy
                                // <source> to <target> succeeded". After these removals it is
                                // "<source> to <target> " with a trailing space. If the text has
                                // no " to ", IndexOf returns -1, Remove throws, and the exception
                                // is not caught here.
                                newValue = newValue.Replace("Operation to Copy ", "");
                                newValue = newValue.Replace("Operation to Move ", "");
                                newValue = newValue.Replace("succeeded", "");
                                
                                int indexValue = newValue.IndexOf(" to ");
                                string docpath = newValue;
                                string docTarget = docpath;
                                // Splits at the first " to ": docpath is the source and docTarget
                                // is what follows the four-character separator. Example:
                                // "/sites/a/Docs/f.docx to /sites/a/Lib2 " gives source
                                // "/sites/a/Docs/f.docx" and target "/sites/a/Lib2 ".
                                docpath = docpath.Remove(indexValue);
                                docTarget = docTarget.Remove(0, indexValue + 4);
                                vFile_Name = docpath;
                                int indexx = vFile_Name.LastIndexOf("/");
                                // The file name is the source's last segment, here "f.docx".
                                vFile_Name = vFile_Name.Remove(0, indexx + 1);

                                String siteName = vSite_Path.Replace("http://", "").Replace("https://", "");
                                int genericIndex = siteName.IndexOf("/", 0);
                                if (genericIndex > -1)
                                {
                                    siteName = siteName.Remove(0, genericIndex + 1);
                                    docpath = docpath.Replace(siteName, "");
                                }

                                if (docpath.IndexOf("/") == 0)
                                {
                                    SiteUrl = vSite_Path + docpath;
                                }
                                else
                                {
                                    SiteUrl = vSite_Path + "/" + docpath;
                                }
                                String sourceUrl = SiteUrl;
                                sourceUrl = sourceUrl.Replace("http://", "");
                                sourceUrl = sourceUrl.Replace("https://", "");
                                sourceUrl = sourceUrl.Replace("//", "/");
                                sourceUrl = sourceUrl.Replace("/" + vFile_Name, "");
                                SiteUrl = (isHttp ? "http://" : "https://") + sourceUrl;
                                docTarget = docTarget.Replace(siteName, "");
                                int urlLength = vSite_Path.Length;
                                String siteUrls = vSite_Path;
                                // Drops one trailing slash from the web URL so that joining it to
                                // a target starting with "/" does not produce "//".
                                if (vSite_Path.LastIndexOf("/") == vSite_Path.Length - 1)
                                {
                                    siteUrls = siteUrls.Substring(0, urlLength - 1);
                                }
                                docTarget = docTarget.Replace("//", "/");
                                Burl = siteUrls + docTarget;
                                Burl = Burl.Replace("/" + vFile_Name, "");
                                vDetailsValue = "[" + vFile_Name + "] Copied <SLASH_R><SLASH_N> From: " + SiteUrl + "<SLASH_R><SLASH_N> To: " + Burl;
                            }
                        }
                        else if (vItem_Name == "Site Content and Structure: Move")
                        {
                            if (newValue.Contains("Operation to Move"))
                            {
                                // Same parsing as the copy case. Here webapp (scheme plus host) is
                                // used to turn a server-relative source path into an absolute URL.
                                String webapp = vSite_Path;

                                Boolean isHttp = true;
                                if (webapp.Contains("https://"))
                                {
                                    isHttp = false;
                                }

                                webapp = webapp.Replace("http://", "");
                                webapp = webapp.Replace("https://", "");

                                int generecIndex = webapp.IndexOf("/", 0);
                                if (generecIndex > 0)
                                {
                                    webapp = webapp.Substring(0, generecIndex);
                                }
                                if (isHttp == true)
                                {

                                    webapp = "http://" + webapp;
                                }
                                else
                                {
                                    webapp = "https://" + webapp;
                                }
                                vOperation = "Moved";
                                vObjectType = "Site Content and Structure";
                                // These first assignments to vFile_Name and Burl are overwritten
                                // further down, once the job text has been parsed.
                                vFile_Name = oldValue;
                                Burl = vSite_Path;
                                Burl = Burl.Replace("/" + vFile_Name, "");
                                Burl = Burl.Replace("/" + vFile_Name, "");
                                newValue = newValue.Replace("Operation to Move ", "");
                                newValue = newValue.Replace("Operation to Copy ", "");
                                newValue = newValue.Replace("succeeded", "");
                                int indexValue = newValue.IndexOf(" to ");
                                string docpath = newValue;
                                string docTarget = docpath;
                                docpath = docpath.Remove(indexValue);
                                docTarget = docTarget.Remove(0, indexValue + 4);
                                vFile_Name = docpath;
                                int indexx = vFile_Name.LastIndexOf("/");
                                vFile_Name = vFile_Name.Remove(0, indexx + 1);
                                // Rewrites the local newValue for display, but vDetailsValue below
                                // is built from SiteUrl and Burl, not from newValue.
                                newValue = newValue.Insert(indexValue, " <SLASH_R><SLASH_N>");
                                newValue = newValue.Replace(" to ", " To: ");
                                
                                if (docpath.IndexOf("/") == 0)
                                {
                                    SiteUrl = webapp + docpath;
                                }
                                else
                                {
                                    SiteUrl = vSite_Path + "/" + docpath;
                                }
                                SiteUrl = SiteUrl.Replace("/" + vFile_Name, "");
                                String siteName = vSite_Path.Replace("http://", "").Replace("https://", "");
                                int genericIndex = siteName.IndexOf("/", 0);
                                if (genericIndex > -1)
                                {
                                    siteName = siteName.Remove(0, genericIndex + 1);
                                    docpath = docpath.Replace(siteName, "");
                                }
                                docTarget = docTarget.Replace(siteName, "");
                                int urlLength = vSite_Path.Length;
                                String siteUrls = vSite_Path;
                                if (vSite_Path.LastIndexOf("/") == vSite_Path.Length - 1)
                                {
                                    siteUrls = siteUrls.Substring(0, urlLength - 1);
                                }
                                docTarget = docTarget.Replace("//", "/");
                                Burl = siteUrls + docTarget;
                                Burl = Burl.Replace("/" + vFile_Name, "");
                                vDetailsValue = "[" + vFile_Name + "] Moved <SLASH_R><SLASH_N> From: " + SiteUrl + "<SLASH_R><SLASH_N> To: " + Burl;
                            }
                        }
                        else if(!vItem_Name.Contains("Site Content and Structure"))
                        {

                            // Ordinary list items whose name contains one of the known
                            // health-report phrases are skipped entirely; the method returns
                            // without writing.
                            notHealthAlert = IsNotHealthAlert(vItem_Name);
                            if(notHealthAlert == true)
                            {                                
                            if (properties.List.BaseType == SPBaseType.DocumentLibrary)
                            {
                                vOperation = "Updated";
                                vObjectType = "Document";
                            }
                            else
                            {
                                vOperation = "Updated";
                                vObjectType = "List Item";
                            }
                            vFile_Name = documentName;
                            Burl = listTitle + "/" + documentName;
                            Burl = vSite_Path + "/Lists/" + Burl;
                            Burl = Burl.Replace("/" + vFile_Name, "");
                                if (properties.List.BaseType == SPBaseType.DocumentLibrary)
                                {
                                    vDetailsValue = "[" + column + "] Updated <SLASH_R><SLASH_N> From: " + oldValue + " <SLASH_R><SLASH_N> To: " + newValue;
                                }
                                else
                                {
                                    vDetailsValue = "[" + column + "] Updated <SLASH_R><SLASH_N> From: " + oldValue + " <SLASH_R><SLASH_N> To: " + newValue;
                                }
                            }
                            else
                            {
                                return;
                            }

                        }
                    }
                    else if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                    {
                        // Same copy-link handling as logCopyUpdate. In practice ItemUpdating calls
                        // this method only for values that differ, so here the _CopySource value
                        // has changed.
                        if (column == "_CopySource")
                        {
                            vFile_Name = vItem_Name;
                            newValue = newValue.Replace("/" + vFile_Name, "");
                            String folderUrl = Aurl.Replace("/" + vFile_Name, "");
                            vDetailsValue = "[Document] Copy Updated: " + vFile_Name;
                            vOperation = "Copy Updated";
                            vObjectType = "Document";
                            Burl = vSite_Path + "/" + folderUrl;
                        }
                        else
                        {
                        vFile_Name = vItem_Name;
                        // The document's folder URL is the web URL + "/" + AfterUrl without "/" +
                        // file name. Example: "Docs/Sub/a.docx" gives web URL + "/Docs/Sub".
                        Burl = vSite_Path + "/" + Aurl;
                        Burl = Burl.Replace("/" + vFile_Name, "");
                        vDetailsValue = "[" + column + "] MetaData Updated <SLASH_R><SLASH_N> From: " + oldValue + " <SLASH_R><SLASH_N> To: " + newValue;
                        vOperation = "MetaData Updated";
                        vObjectType = "Document";
                        }
                    }
                    else if (properties.ListItem.FileSystemObjectType.ToString() == "Folder")
                    {
                            vFile_Name = vItem_Name;
                            vOperation = "MetaData Updated";
                            vObjectType = "Folder";
                            // Folders use the before URL; the folder's own name is removed to
                            // leave its parent. Example: "Docs/Old" named "Old" gives web URL +
                            // "/Docs".
                            Burl = vSite_Path + "/" + Burl;
                            Burl = Burl.Replace("/" + vFile_Name, "");
                            vDetailsValue = "[" + column + "] MetaData Updated <SLASH_R><SLASH_N> From: " + oldValue + " <SLASH_R><SLASH_N> To: " + newValue;                            
                        
                    }
                }

                newValue = null;
            }

            // An empty operation means no branch matched, and no row is written.
            if (vOperation == "null" || vOperation == "")
            {

            }
            else
            {
                vOperation = Quote(vOperation);
                if (vFile_Name != null)
                {
                    vFile_Name = Quote(vFile_Name);
                }
                if (Burl != null)
                {
                    Burl = Quote(Burl);
                }
                if (vDetailsValue != null)
                {
                    vDetailsValue = Quote(vDetailsValue);
                }

                vSite_Path = Quote(vSite_Path);
                vObjectType = Quote(vObjectType);
                // SiteUrl holds the parsed source folder for copy and move jobs, and the text null
                // otherwise; both are quoted before the call.
                SiteUrl = Quote(SiteUrl);
                if (vFile_Name != "null")
                {
                    Common.AddDataInTableSP_AUDIT0(vFile_Name, Burl, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, vDetailsValue, SiteUrl);
                }
            }
        }

        /// <summary>
        /// Returns false when the text contains any of eight fixed health-report phrases, and true
        /// otherwise. Matching is a case-sensitive substring test. A null argument throws.
        /// </summary>
        private Boolean IsNotHealthAlert(String str)
        {
            Boolean flag = true;

            if (str.Contains("Drives used for SQL databases are running out of free space"))
            {
                flag = false;
            }
            else if (str.Contains("Drives are at risk of running out of free space"))
            {
                flag = false;
            }
            else if (str.Contains("The Application Discovery and Load Balancer Service is not running in this farm"))
            {
                flag = false;
            }
            else if (str.Contains("The Security Token Service is not available"))
            {
                flag = false;
            }
            else if (str.Contains("One or more services have started or stopped unexpectedly"))
            {
                flag = false;
            }
            else if (str.Contains("Drives are running out of free space"))
            {
                flag = false;
            }
            else if (str.Contains("One or more servers is not responding"))
            {
                flag = false;
            }
            else if (str.Contains("Some content databases are growing too large."))
            {
                flag = false;
            }

            return flag;

        }

        /// <summary>
        /// Writes a restore or update row for a document-library item that ItemUpdating saw without
        /// version keys, or a restore row for a list item. Unreadable properties keep their ""
        /// defaults.
        /// </summary>
        private void LogRestoreEventData(SPItemEventProperties properties)
        {
            var DocumentName = "";
            var docname = "";
            var docpath = "";
            var username = "";
            var webURL = "";
            String vOperation = "";
            var listTitle = "";
            var DocName = "";
            String vDetailsValue = "";
            String vSite_Name = "";
            var timestamp = "";
            String vObjectType = "";
            String Burl = "";
            var displayName = "";

            timestamp = Common.GetTime();

            try
            {
                docname = properties.BeforeUrl;
            }
            catch (Exception ex)
            {

            }


            try
            {
                docpath = properties.AfterUrl;
            }
            catch (Exception ex)
            {

            }



            try
            {
                username = properties.UserDisplayName;
            }
            catch (Exception ex)
            {

            }

            try
            {
                webURL = properties.WebUrl;
            }
            catch (Exception ex)
            {

            }

            try
            {
                // The raw event type name (for example "ItemUpdating") stays as the operation when
                // BeforeUrl is empty in a document library, because the branch below does not
                // replace it.
                vOperation = properties.EventType.ToString();
            }
            catch (Exception ex)
            {

            }

            try
            {
                DocumentName = properties.ListItem.DisplayName.ToString();
            }
            catch (Exception ex)
            {

            }

            try
            {
                displayName = properties.ListItem.DisplayName;
            }
            catch (Exception ex)
            {

            }

            try
            {
                listTitle = properties.ListItem.ParentList.ToString();
            }
            catch (Exception ex)
            {

            }

            try
            {
                DocName = properties.ListItem.Name.ToString();
            }
            catch (Exception ex)
            {

            }

            try
            {
                vSite_Name = properties.Web.Title.ToString();
            }
            catch (Exception ex)
            {

            }

            // A failed or empty web title skips writing altogether.
            if (vSite_Name != "")
            {
                if (properties.List.BaseType == SPBaseType.DocumentLibrary)
                {
                    if (docname != "")
                    {
                        // Equal before and after URLs mean the item stayed in place, which this
                        // method records as a restore. Differing URLs are recorded as an update.
                        if (docname == docpath)
                        {
                            if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                            {
                                vOperation = "Restored";
                                vObjectType = "Document";
                                vDetailsValue = "[Document] Restored: " + DocName;
                            }
                            else
                            {
                                vOperation = "Restored";
                                vObjectType = "Folder";
                                vDetailsValue = "[Folder] Restored: " + DocName;
                            }

                        }
                        else
                        {
                            if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                            {
                                vOperation = "Updated";
                                vObjectType = "Document";
                                vDetailsValue = "[Document] Updated: " + DocName;
                            }
                            else
                            {
                                vOperation = "Updated";
                                vObjectType = "Folder";
                                vDetailsValue = "[Folder] Updated: " + DocName;
                            }
                        }
                    }
                    // The folder URL is the web URL + "/" + BeforeUrl, minus "/" + item name.
                    // Example: "Docs/a.docx" named "a.docx" gives web URL + "/Docs".
                    Burl = webURL + "/" + docname;
                    Burl = Burl.Replace("/" + DocName, "");
                }
                else
                {
                    // ItemUpdating only calls this method for document libraries, because it
                    // forces both version flags true for other lists. This branch therefore runs
                    // only when other code calls the method.
                    vOperation = "Restored";
                    vObjectType = "List Item";
                    docname = listTitle + "/" + DocumentName;
                    DocName = docname;
                    Burl = webURL + "/" + docpath;
                    Burl = Burl.Replace("/" + DocName, "");
                    vDetailsValue = "[List Item] Restored: " + DocName;
                }

                DocName = Quote(DocName);
                Burl = Quote(Burl);
                username = Quote(username);
                webURL = Quote(webURL);
                vDetailsValue = Quote(vDetailsValue);
                vObjectType = Quote(vObjectType);
                vOperation = Quote(vOperation);


                // The permission and group arguments are passed as empty text, and vSite_Name is
                // passed unquoted; the remaining text values were quoted just above.
                Common.AddDataInTableSP_AUDIT0(DocName, Burl, "", "", username, timestamp, vSite_Name, webURL, vOperation, vObjectType, vDetailsValue, "'null'");
            }
        }

        /// <summary>
        /// File-based counterpart of LogRestoreEventData. It writes the same tag sequence as
        /// LogListEventRenameProperties, with restore and update labels, and opens the file only
        /// when the web title could be read.
        /// </summary>
        private void LogRestoreData(SPItemEventProperties properties)
        {
            String DocumentName = "";
            String DocName = "";
            String Docpath = "";
            String username = "";
            String webURL = "";
            String strOperation = "";
            String displayName = "";
            String listTitle = "";
            String vItem_Name = "";
            String webName = "";
            CultureInfo.CurrentCulture.ClearCachedData();
            string vYear = System.DateTime.Now.Year.ToString();
            string vMonth = System.DateTime.Now.Month.ToString();
            string vDay = System.DateTime.Now.Day.ToString();
            string vHour = System.DateTime.Now.ToString(" HH:mm:ss");
            string vLog_Time = vMonth + "/" + vDay + "/" + vYear + vHour;
            string vLog_File_Path = Common.CreateFilePath(vLog_Time);

            try
            {
                DocName = properties.BeforeUrl;
            }
            catch (Exception ex)
            {

            }

            try
            {
                Docpath = properties.AfterUrl;
            }
            catch (Exception ex)
            {

            }

            try
            {
                username = properties.UserDisplayName;
            }
            catch (Exception ex)
            {

            }

            try
            {
                webURL = properties.WebUrl;
            }
            catch (Exception ex)
            {

            }

            try
            {
                strOperation = properties.EventType.ToString();
            }
            catch (Exception ex)
            {

            }

            try
            {
                DocumentName = properties.ListItem.DisplayName.ToString();
            }
            catch (Exception ex)
            {

            }

            try
            {
                displayName = properties.ListItem.DisplayName;
            }
            catch (Exception ex)
            {

            }

            try
            {
                listTitle = properties.ListItem.ParentList.ToString();
            }
            catch (Exception ex)
            {

            }

            try
            {
                vItem_Name = properties.ListItem.Name.ToString();
            }
            catch (Exception ex)
            {

            }

            try
            {
                webName = properties.Web.Title.ToString();
            }
            catch (Exception ex)
            {

            }

            if (webName != "")
            {
                StreamWriter fileStream = new StreamWriter(vLog_File_Path, true, Encoding.Unicode);
                if (properties.List.BaseType == SPBaseType.DocumentLibrary)
                {
                    if (DocName != "")
                    {
                        if (DocName == Docpath)
                        {
                            if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                            {
                                Common.WriteStringToFIleWithTag(fileStream, "OPT", "Document Restore");
                            }
                            else
                            {
                                Common.WriteStringToFIleWithTag(fileStream, "OPT", "Folder Restore");
                            }
                        }
                        else
                        {
                            if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                            {
                                Common.WriteStringToFIleWithTag(fileStream, "OPT", "Document Update");
                            }
                            else
                            {
                                Common.WriteStringToFIleWithTag(fileStream, "OPT", "Folder Update");
                            }
                        }
                    }
                    else
                    {
                        Common.WriteStringToFIleWithTag(fileStream, "OPT", strOperation);
                    }
                    // In document libraries, BURL holds the item name, not the before URL.
                    Common.WriteStringToFIleWithTag(fileStream, "BURL", vItem_Name);
                    Common.WriteStringToFIleWithTag(fileStream, "AURL", Docpath);
                }
                else
                {
                    Common.WriteStringToFIleWithTag(fileStream, "OPT", "Listitem Restore");
                    DocName = listTitle + "/" + DocumentName;
                    Common.WriteStringToFIleWithTag(fileStream, "BURL", DocName);
                    Common.WriteStringToFIleWithTag(fileStream, "AURL", Docpath);
                }
                Common.WriteStringToFIleWithTag(fileStream, "UN", username);
                Common.WriteStringToFIleWithTag(fileStream, "TIME", vLog_Time);
                Common.WriteStringToFIleWithTag(fileStream, "SITENAME", webName);
                Common.WriteStringToFIleWithTag(fileStream, "SURL", webURL);
                Common.WriteStringToFIleWithTag(fileStream, "DETAILS", "");
                Common.WriteStringToFIleWithTag(fileStream, "IP", clientIP);
                // Close errors are swallowed here, unlike LogListEventRenameProperties, where the
                // close is not guarded.
                try
                {
                    fileStream.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Connects to a fixed server name with integrated Windows authentication (LoginSecure) and
        /// runs a SELECT over the audit table, ordered by Occurred, through the database's
        /// ExecuteWithResults. It then reads the row and column counts of each returned table. Any
        /// existing connection is closed before connecting.
        /// </summary>
        private void sqlserver()
        {
            String smoServerName = "sysazo93";
            Server smoServer = new Server(smoServerName);
            if (smoServer.ConnectionContext.IsOpen)
            {
                smoServer.ConnectionContext.Disconnect();
            }
            smoServer.ConnectionContext.LoginSecure = true;
            smoServer.ConnectionContext.Connect();
            String sql = "SELECT * FROM [Sysazo_DB].dbo.SysazoAuditData order by Occurred";
            Microsoft.SqlServer.Management.Smo.Database db = smoServer.Databases["Sysazo_DB"];
            DataSet dataSet = db.ExecuteWithResults(sql);
            int size = dataSet.Tables.Count;
            DataTable dataTable = null;
            for (int i = 0; i < size; i++)
            {
                dataTable = dataSet.Tables[i];
                int rowcount = dataTable.Rows.Count;
                if (rowcount > 0)
                {
                    int columncount = dataTable.Columns.Count;
                }
            }

        }

        /// <summary>
        /// Second stage of classification. It maps the GetOperationName label to the stored
        /// operation, object type and details text, picks the location argument by event type, and
        /// writes at most one row. Nothing is written when the web title is empty.
        /// </summary>
        private void LogListEvent(SPItemEventProperties properties)
        {
            String vFile_Name = "";
            String vItemUrl = "";
            String vPermName = "";
            String vUserGroupName = "";
            String UserName = "";
            String datetimestar = "";
            String vSite_Name = "";
            String strOperation = "";
            String vDetailsValue = "";
            String listTitle = "";

            datetimestar = Common.GetTime();

             String Burl = "";
            String Aurl = "";
            String docpath = "";
            String vObjectType = "";
            String documentName = ""; 
            String vSite_Path = "";
            String vListParentUrl = "";
            try
            {
                Burl = properties.BeforeUrl;
            }
            catch (Exception ex)
            {
            }

            try
            {
                Aurl = properties.AfterUrl;
            }
            catch (Exception ex)
            {
            }

            try
            {
                vFile_Name = properties.ListItem.Name;

            }
            catch (Exception ex)
            {

            }
            try
            {
                documentName = properties.ListItem.Title;
            }
            catch (Exception ex)
            {

            }
            try
            {
                listTitle = properties.ListItem.ParentList.ToString();
            }
            catch (Exception ex)
            {
            }

            try
            {
                vSite_Path = properties.WebUrl;
                // vListParentUrl starts as the web URL and gets "/Lists" appended for list-item
                // labels, so docpath below points at the list.
                vListParentUrl = vSite_Path;
            }
            catch (Exception ex)
            {}
            
            try
            {
                vItemUrl = properties.AfterUrl;
                if (properties.EventType.ToString() == "ItemAttachmentAdded" || properties.EventType.ToString() == "ItemAttachmentDeleted") {
                    vItemUrl = null;
                }
                if (vItemUrl == null)
                {
                    vItemUrl = vSite_Path + "/Lists/" + listTitle + "/" + vFile_Name;
                    int index = vItemUrl.LastIndexOf("/");
                    vItemUrl = vItemUrl.Remove(index);
                }
            }
            catch (Exception ex)
            {
            }

            try
            {
                UserName = properties.UserDisplayName.ToString();
                UserName = Quote(UserName);
            }
            catch (Exception ex)
            {

            }
            
            
            try
            {
                vSite_Name = properties.Web.Title.ToString();
            }
            catch (Exception ex)
            {
            }
            // Stays null if the event type cannot be read. After the plain quote wrapping at the
            // end it becomes "''", which the fallback branch skips.
            String vOperation = null;
            try
            {
                strOperation = properties.EventType.ToString();
                 vOperation = GetOperationName(strOperation, properties);
                
            }
            catch (Exception ex) { }

            // Takes the after URL's last segment and removes every "/". Example:
            // "Lists/Tasks/Attachments/1/a.txt" gives "a.txt", the attachment name used in the
            // details.
            String url = GetDocName(Aurl);
            if (url != null)
            {
                url = url.Replace("/", "");
            }

            if (vOperation == "Attachment Add")
            {
                vOperation = "Attachment Added";
                vObjectType = "List Item";
                
                vDetailsValue = "[List Item] Attachment Added: " + url;
            }
            else if (vOperation == "Attachment Delete")
            {
                vOperation = "Attachment Deleted";
                vObjectType = "List Item";
                // For a deleted attachment the after URL is gone, so its name comes from the
                // before URL's last segment. A null BeforeUrl makes LastIndexOf throw here, and
                // that exception is not caught.
                url = Burl;
                int docsindex = url.LastIndexOf("/");
                url = url.Remove(0, docsindex + 1);
                vDetailsValue = "[List Item] Attachment Deleted: " + url;
            }
            else if (vOperation == "Document Moved")
            {
                // When the moved item's name cannot be read, it is taken from the before URL's
                // last segment and appended directly to the web URL without a separator.
                if (vFile_Name == "")
                {
                    int docsindex = Burl.LastIndexOf("/");
                    vFile_Name = Burl.Remove(0, docsindex + 1);                    
                    vItemUrl = vSite_Path + vFile_Name;
                }
                vOperation = "Moved";
                vObjectType = "Document";
                vDetailsValue = "[Document] Moved <SLASH_R><SLASH_N> From: "+ Burl+ "<SLASH_R><SLASH_N> To: " + Aurl ;
            }
            else if (vOperation == "Folder Moved")
            {
                vOperation = "Moved";
                vObjectType = "Folder";
                vDetailsValue = "[Folder] Moved <SLASH_R><SLASH_N> From: " + Burl + "<SLASH_R><SLASH_N> To: " + Aurl;
            }
            else if (vOperation == "Document Checked Out")
            {
                vOperation = "Checked Out";
                vObjectType = "Document";
                vDetailsValue = "[Document] Checked Out: " + vFile_Name;
            }
            else if (vOperation == "Document Checked In")
            {
                vOperation = "Checked In";
                vObjectType = "Document";
                vDetailsValue = "[Document] Checked In: " + vFile_Name;
            }
            else if (vOperation == "Discard Document Check Out")
            {
                vOperation = "Check Out Discarded";
                vObjectType = "Document";
                vDetailsValue = "[Document] Check Out Discarded: " + vFile_Name;
                // Replaces the details set on the line above, so the stored text is this sentence
                // form.
                vDetailsValue = vFile_Name + " Document was discrad checked out for stop editing in  " + listTitle + " Library";
            }
            else if (vOperation == "Document Library Rename")
            {
                vOperation = "Renamed";
                vObjectType = "Document Library";
                vDetailsValue = "[Document Library] Renamed: " + vFile_Name;
            }
            else if (vOperation == "Document restore from recyle bin")
            {
                vOperation = "Restored from Recyle Bin";
                vObjectType = "Document";
                vDetailsValue = "[Document] Restored <SLASH_R><SLASH_N> From: Recyle bin <SLASH_R><SLASH_N> To: " + listTitle;
            }
            else if (vOperation == "Folder restore from recyle bin")
            {
                vOperation = "Restored from Recyle Bin";
                vObjectType = "Folder";
                vDetailsValue = "[Folder] Restored <SLASH_R><SLASH_N> From: Recyle bin <SLASH_R><SLASH_N> To: " + listTitle;
            }
            else if (vOperation == "Document Added")
            {
                vOperation = "Added";
                vObjectType = "Document";
                vDetailsValue = "[Document] Added: " + vFile_Name;
            }
            else if (vOperation == "Folder Added")
            {
                vOperation = "Added";
                vObjectType = "Folder";
                vDetailsValue = "[Folder] Added: " + vFile_Name;
            }
            else if (vOperation == "ListItem restore from recyle bin")
            {
                vListParentUrl += "/"+ "Lists";
                vOperation = "Restored from Recyle Bin";
                vObjectType = "List Item";
                vDetailsValue = "[List Item] Restored <SLASH_R><SLASH_N> From: Recyle bin <SLASH_R><SLASH_N> To: " + listTitle;
            }
            else if (vOperation == "List Item Added")
            {
                // List items without a readable name fall back to their Title.
                if (vFile_Name == "")
                {
                    vFile_Name = documentName;
                }
                vListParentUrl += "/" + "Lists";
                
                vOperation = "Added";
                vObjectType = "List Item";
                vDetailsValue = "[List Item] Added: " + vFile_Name;
            }
            else if (vOperation == "Document Update")
            {
                vOperation = "Updated";
                vObjectType = "Document";
                vDetailsValue = "[Document] Updated: " + vFile_Name;
            }
            else if (vOperation == "Folder Update")
            {
                vOperation = "Updated";
                vObjectType = "Folder";
                vDetailsValue = "[Folder] Updated: " + vFile_Name;
            }
            else if (vOperation == "Listitem Updated")
            {
                if (vFile_Name == "")
                {
                    vFile_Name = documentName;
                }
                vListParentUrl += "/" + "Lists";
                vOperation = "Updated";
                vObjectType = "List Item";
                vDetailsValue = "[List Item] Updated: " + vFile_Name;
            }
            // Quoting is wrapped in try, but Quote handles null itself; a null name becomes ''.
            try{vFile_Name = Quote(vFile_Name);}catch(Exception e) { }
            
            docpath = vListParentUrl + "/" + listTitle;
            docpath = Quote(docpath);
            vListParentUrl = Quote(vListParentUrl);
            // The operation is wrapped in quotes without doubling embedded quotes, unlike the
            // Quote calls; a null operation becomes ''.
            vOperation = "'" + vOperation + "'";                
            vItemUrl = Quote(vItemUrl);
            vDetailsValue = Quote(vDetailsValue);
            vObjectType = Quote(vObjectType);
            vSite_Path = Quote(vSite_Path);

            if (vSite_Name != "")
            {
                // Attachment events use the item URL built above as the location; the other writes
                // below use docpath.
                if (strOperation == "ItemAttachmentAdded")
                {
                    Common.AddDataInTableSP_AUDIT0(vFile_Name, vItemUrl, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, vDetailsValue, "'null'");
                }
                else if (strOperation == "ItemAttachmentDeleted")
                {
                    Common.AddDataInTableSP_AUDIT0(vFile_Name, vItemUrl, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, vDetailsValue, "'null'");
                }
                else if (strOperation == "ItemFileMoved")
                {
                    Common.AddDataInTableSP_AUDIT0(vFile_Name, docpath, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, vDetailsValue, "'null'");
                }
                else if (strOperation == "ItemDeleted")
                {
                    // Deletes are written only in document libraries, and only when the two URLs
                    // are not both null and differ; ItemDeleted already filters to that case
                    // before calling here.
                    if (properties.List.BaseType == SPBaseType.DocumentLibrary)
                    {
                        if (Burl == null && Aurl == null)
                        {

                        }
                        else if (Burl == Aurl)
                        {

                        }
                        else
                        {
                            Common.AddDataInTableSP_AUDIT0(vFile_Name, docpath, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, vDetailsValue, "'null'");
                        }
                    }
                }
                else if (strOperation == "ItemAdded")
                {

                    // Every ItemAdded branch makes the same write, so adds and recycle-bin
                    // restores are always logged once the web title is readable.
                    if (properties.List.BaseType == SPBaseType.DocumentLibrary)
                    {
                        if (Burl == null && Aurl == null)
                        {
                            Common.AddDataInTableSP_AUDIT0(vFile_Name, docpath, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, vDetailsValue, "'null'");
                        }
                        else
                        {
                            Common.AddDataInTableSP_AUDIT0(vFile_Name, docpath, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, vDetailsValue, "'null'");
                        }
                    }
                    else
                    {
                        if (Burl == null && Aurl == null)
                        {
                            Common.AddDataInTableSP_AUDIT0(vFile_Name, docpath, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, vDetailsValue, "'null'");
                        }
                        else
                        {
                            Common.AddDataInTableSP_AUDIT0(vFile_Name, docpath, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, vDetailsValue, "'null'");
                        }
                    }
                }
                else if (strOperation == "ItemUpdating")
                {
                    // Every ItemUpdating branch makes the same write.
                    if (properties.List.BaseType == SPBaseType.DocumentLibrary)
                    {
                        if (Burl != "")
                        {
                            if (Burl == Aurl)
                            {
                                Common.AddDataInTableSP_AUDIT0(vFile_Name, docpath, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, vDetailsValue, "'null'");

                            }
                            else
                            {
                                Common.AddDataInTableSP_AUDIT0(vFile_Name, docpath, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, vDetailsValue, "'null'");
                            }
                        }
                        else
                        {
                            Common.AddDataInTableSP_AUDIT0(vFile_Name, docpath, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, vDetailsValue, "'null'");
                        }
                    }
                    else
                    {
                        Common.AddDataInTableSP_AUDIT0(vFile_Name, docpath, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, vDetailsValue, "'null'");
                    }
                }
                else
                {
                    // Other event types are written unless the operation ended up empty or as the
                    // text null.
                    if (vOperation == "''")
                    {

                    }
                    else if (vOperation == "'null'")
                    {

                    }
                    else
                    {
                        Common.AddDataInTableSP_AUDIT0(vFile_Name, docpath, vPermName, vUserGroupName, UserName, datetimestar, vSite_Name, vSite_Path, vOperation, vObjectType, vDetailsValue, "'null'");
                    }
                }

            }
        }

        /// <summary>
        /// First stage of classification: maps the raw event type name to an intermediate label,
        /// using the list type, the item's file-system type and whether the before and after URLs
        /// are null or equal. Event types with no case here are returned unchanged.
        /// </summary>
        private String GetOperationName(String strOperation, SPItemEventProperties properties)
        {
            String DocName = "";
            String Docpath = "";

            try
            {
                DocName = properties.BeforeUrl;
            }
            catch (Exception ex)
            {

            }


            try
            {
                Docpath = properties.AfterUrl;
            }
            catch (Exception ex)
            {

            }

            String vOperation = strOperation;
            if (strOperation == "ItemAttachmentAdded")
            {
                vOperation = "Attachment Add";
            }
            else if (strOperation == "ItemAttachmentDeleted")
            {
                vOperation = "Attachment Delete";
            }
            else if (strOperation == "ItemFileMoved")
            {
                if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                {
                    vOperation = "Document Moved";
                }
                else
                {
                    vOperation = "Folder Moved";
                }
            }
            else if (strOperation == "ItemCheckedOut")
            {
                vOperation = "Document Checked Out";
                
            }
            else if (strOperation == "ItemCheckedIn")
            {
                vOperation = "Document Checked In";
                
            }
            else if (strOperation == "ItemUncheckedOut")
            {
                vOperation = "Discard Document Check Out";
            }
            else if (strOperation == "ItemDeleted")
            {
                if (properties.List.BaseType == SPBaseType.DocumentLibrary)
                {
                    // In document libraries every ItemDeleted case becomes a move label. If the
                    // item's type cannot be read, the two guarded cases fall back to "Document
                    // Moved".
                    if (DocName == null && Docpath == null)
                    {
                        if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                        {
                            vOperation = "Document Moved";
                        }
                        else
                        {
                            vOperation = "Folder Moved";
                        }
                    }
                    else if (DocName == Docpath)
                    {
                        try
                        {
                            if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                            {
                                vOperation = "Document Moved";
                            }
                            else
                            {
                                vOperation = "Folder Moved";
                            }
                        }
                        catch (Exception ex)
                        {
                            vOperation = "Document Moved";
                        }
                    }
                    else
                    {
                        try
                        {
                            if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                            {
                                vOperation = "Document Moved";
                            }
                            else
                            {
                                vOperation = "Folder Moved";
                            }
                        }
                        catch (Exception ex)
                        {
                            vOperation = "Document Moved";
                        }
                    }
                }
            }
            else if (strOperation == "ItemAdded")
            {
                if (properties.List.BaseType == SPBaseType.DocumentLibrary)
                {
                    // An add with both URLs null is labelled a recycle-bin restore. In non-library
                    // lists, folder items are labelled "Folder restore from recyle bin", which
                    // LogListEvent maps to a Folder object type.
                    if (DocName == null && Docpath == null)
                    {
                        if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                        {
                            vOperation = "Document restore from recyle bin";
                        }
                        else
                        {
                            vOperation = "Folder restore from recyle bin";
                        }
                    }
                    else
                    {
                        if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                        {
                            vOperation = "Document Added";
                        }
                        else
                        {
                            vOperation = "Folder Added";
                        }
                    }
                }
                else
                {
                    if (DocName == null && Docpath == null)
                    {
                        if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                        {
                            vOperation = "ListItem restore from recyle bin";
                        }
                        else
                        {
                            vOperation = "Folder restore from recyle bin";
                        }
                    }
                    else
                    {
                        // Outside document libraries, folders are recognised by the content type
                        // name "Folder" rather than by FileSystemObjectType.
                        if (properties.ListItem.ContentType.Name.ToString() == "Folder")
                        {
                            vOperation = "Folder Added";
                        }
                        else
                        {
                            vOperation = "List Item Added";
                        }
                    }
                }
            }
            else if (strOperation == "ItemUpdating")
            {
                if (properties.List.BaseType == SPBaseType.DocumentLibrary)
                {
                    // A null BeforeUrl passes this test and then compares against AfterUrl.
                    // Differing URLs are always labelled "Document Update", even for folders.
                    if (DocName != "")
                    {
                        if (DocName == Docpath)
                        {
                            if (properties.ListItem.FileSystemObjectType.ToString() == "File")
                            {
                                vOperation = "Document Update";
                            }
                            else
                            {
                                vOperation = "Folder Update";
                            }
                        }
                        else
                        {
                            vOperation = "Document Update";
                        }
                    }
                    else
                    {
                        // An empty BeforeUrl keeps the raw "ItemUpdating" text, which LogListEvent
                        // has no case for, so it is stored unchanged.
                        vOperation = strOperation;
                    }
                }
                else
                {
                    vOperation = "Listitem Updated";
                }
            }

            // Returns the original event type name when no case matched. Examples:
            // ItemFileConverted and ContextEvent come back as-is, and ItemDeleted in a list that
            // is not a document library stays "ItemDeleted".
            return vOperation;
        }
    }

}
