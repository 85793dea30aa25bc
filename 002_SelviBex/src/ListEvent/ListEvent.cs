/*
 * Records list and column changes in a SharePoint site as audit rows. The FieldAdding,
 * FieldDeleting, FieldUpdating, ListAdding and ListDeleting handlers only store the requesting
 * client's address, read from the HttpContext captured when the receiver is constructed, and
 * swallow any failure. FieldAdded, FieldDeleted, ListAdded and ListDeleted pass their event
 * properties to LogFieldProperties or LogListProperties. Those two methods read each property in
 * its own try, so a value that cannot be read stays an empty string. They then derive an operation
 * label, an object kind and a details text, wrap most values in single quotes, and hand one row
 * plus a Common.GetTime timestamp to Common.AddDataInTableSP_AUDIT0.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Web;
using System.Web.Security;


namespace SelviBex.ListEvent
{  
    public class ListEvent : SPListEventReceiver// For IT0 logging
    {
        /// <summary>
        /// Static, so one value is shared by every ListEvent instance, and each of the five
        /// address-reading handlers overwrites it.
        /// </summary>
        static string clientIP = "";
       
        /// <summary>
        /// Holds HttpContext.Current from construction time. It is null when no web request is
        /// current, and the Request reads below then throw into their empty catch.
        /// </summary>
        HttpContext hContext;
       
        public ListEvent()
        {
            hContext = HttpContext.Current;
        }


        #region For IT0 Tracking

        
        /// <summary>
        /// The event type here is FieldAdded, so LogFieldProperties labels the row "Column Added".
        /// </summary>
        public override void FieldAdded(SPListEventProperties properties)
        {
            LogFieldProperties(properties);
        }

       
        public override void FieldAdding(SPListEventProperties properties)
        {
            
           // Any failure reading the address, such as having no current request, is ignored, so
           // this handler never throws.
           try
           {
               // Getting Client IP via HttpContext
               clientIP = hContext.Request.UserHostAddress;
           }
           catch (Exception)
           { }
        }

        
        /// <summary>
        /// LogFieldProperties labels every event type other than FieldAdded as "Column Deleted",
        /// which covers this handler.
        /// </summary>
        public override void FieldDeleted(SPListEventProperties properties)
        {
            LogFieldProperties(properties);
        }

       
        public override void FieldDeleting(SPListEventProperties properties)
        {
            try
            {
                // Getting Client IP via HttpContext
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Left empty, so a column update writes no audit row even though FieldUpdating stores the
        /// address.
        /// </summary>
        public override void FieldUpdated(SPListEventProperties properties)
        {
           
        }

        public override void FieldUpdating(SPListEventProperties properties)
        {
            try
            {
                // Getting Client IP via HttpContext
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception)
            { }

        }

        
        public override void ListAdding(SPListEventProperties properties)
        {
            try
            {
                // Getting Client IP via HttpContext
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception)
            { }
            
        }

        public override void ListDeleting(SPListEventProperties properties)
        {
            try
            {
                // Getting Client IP via HttpContext
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception)
            { }
        }


        public override void ListAdded(SPListEventProperties properties)
        {
            // If reading the list's BaseType throws, LogListProperties is never called and the add
            // is not logged. Any exception thrown while logging is swallowed here as well.
            try
            {
               // This para to keep eye on properties obj is not null if where update is performed as properties is null.
                string strBaseType = properties.List.BaseType.ToString(); 
                
                LogListProperties(properties);
            }
            catch (Exception)
            { }
        }

        public override void ListDeleted(SPListEventProperties properties)
        {
            // Unlike ListAdded, this call has no surrounding try, so an exception thrown while
            // logging propagates out of the handler.
            LogListProperties(properties);
        }


        #endregion For IT0 Tracking

        #region IT0 Logging methods

        /// <summary>
        /// Builds one audit row for a column added to or removed from a list or document library.
        /// For example, adding column Priority to a library titled Docs gives the details "[Docs
        /// Document Library] Column Added: Priority".
        /// </summary>
        private void LogFieldProperties(SPListEventProperties properties)
        {
            // Default Values are set for Some variables as they may  not found while accessing to Property values.
            string strListTitel = "";
            string strUserCtx = "";
            string strTime = "";
            string strOpType = "";
            
            string strURL = "";
            string strSiteName = "";
            string strDetails = "";
            string strObjectName = "";

            // The timestamp is taken before any property is read, so it marks the start of
            // logging.
            strTime = Common.GetTime();
            string fieldName = "";
            try
            {
                strSiteName = properties.Web.Title.ToString();
            }
            catch (Exception)
            {
            }

            try
            {
                fieldName = properties.FieldName.ToString();
            }
            catch (Exception)
            {
            }

            try
            {
                strUserCtx = properties.UserDisplayName;
            }
            catch (Exception)
            {
            }

            try
            {
                strURL = properties.WebUrl;
            }
            catch (Exception)
            {
            }

            try
            {
                strListTitel = properties.ListTitle.ToString();
            }
            catch (Exception)
            {
            }

            strDetails = fieldName;

            // This read of properties.List has no try around it, so a null List makes the method
            // throw before any row is written.
            if (properties.List.BaseType == SPBaseType.DocumentLibrary)
            {
                // Only the exact event type name FieldAdded counts as an add, and any other type
                // reaching this method is labelled as a deletion.
                if (properties.EventType.ToString() == "FieldAdded")
                {
                    strOpType = "Column Added";
                    strObjectName = "Document Library";
                    strDetails = "[" + strListTitel + " Document Library] Column Added: " + fieldName;
                }
                else
                {
                    strOpType = "Column Deleted";
                    strObjectName = "Document Library";
                    strDetails = "[" + strListTitel + " Document Library] Column Deleted: " + fieldName;
                }
            }
            else
            {
                if (properties.EventType.ToString() == "FieldAdded")
                {
                    strOpType = "Column Added";
                    strObjectName = "List";
                    strDetails = "[" + strListTitel + " List] Column Added: " + fieldName;
                }
                else
                {
                    strOpType = "Column Deleted";
                    strObjectName = "List";
                    strDetails = "[" + strListTitel + " List] Column Deleted: " + fieldName;
                }
            }

            // Every text value except strSiteName and strTime is wrapped in single quotes before
            // being passed on; for example, the title Docs becomes 'Docs'.
            strListTitel = "'" + strListTitel + "'";
            strOpType = "'" + strOpType + "'";
            strUserCtx = "'" + strUserCtx + "'";
            strURL = "'" + strURL + "'";
            strDetails = "'" + strDetails + "'";
            strObjectName = "'" + strObjectName + "'";

            // Three empty strings fill the positions between the title and the user, and the last
            // argument is the literal text 'null' including its quotes.
            Common.AddDataInTableSP_AUDIT0(strListTitel, "", "", "", strUserCtx, strTime, strSiteName, strURL, strOpType, strObjectName, strDetails,"'null'");
        }

        /// <summary>
        /// Builds one audit row for a list or library that was added, restored or deleted, choosing
        /// labels from the event type name and TemplateId.
        /// </summary>
        private void LogListProperties(SPListEventProperties properties)
        {
            // Default Values are set for Some variables as they may  not found while accessing to Property values.
            string strUserCtx = "";
            string strTime = "" ;
            string strOpType = "";
            
            string strURL = "";
            string strSiteName = "";
            string strDetails = "";
            string strObjectName = "";
            string listTitle = "";

            strTime = Common.GetTime();
            
            try
            {
                strSiteName = properties.Web.Title.ToString();
            }
            catch (Exception)
            {
            }

            try
            {
                listTitle = properties.ListTitle;
            }
            catch (Exception)
            {
            }

            try
            {
                strUserCtx = properties.UserDisplayName;
            }
            catch (Exception)
            {
            }

            try
            {
                strURL = properties.WebUrl;
            }
            catch (Exception)
            {
            }

            try
            {
                // The event type name drives the branch below. If reading it fails, strOpType
                // stays empty, no branch matches, and the row is written with an empty object kind
                // and empty details.
                strOpType = properties.EventType.ToString();
            }
            catch (Exception)
            {
            }
            // No row is written at all when the web title could not be read or is empty.
            if (strSiteName != "")
            {
                try
                {
                    if (strOpType == "ListAdded")
                    {
                        if (properties.List.BaseType == SPBaseType.DocumentLibrary)
                        {
                            // An added list or library with TemplateId -1 is labelled as restored
                            // from the recycle bin. Any other id is labelled Added together with
                            // the list title.
                            if (properties.TemplateId == -1)
                            {
                                strOpType = "Restored from Recyle Bin";
                                strObjectName = "Document Library";
                                strDetails = "[Document Library] Restored from: Recyle bin";
                            }
                            else
                            {
                                strOpType = "Added";
                                strObjectName = "Document Library";
                                strDetails = "[Document Library] Added: " + listTitle;
                            }
                        }
                        else
                        {
                            if (properties.TemplateId == -1)
                            {
                                strOpType = "Restored from Recyle Bin";
                                strObjectName = "List";
                                strDetails = "[List] Restored from: Recyle bin";
                            }
                            else
                            {
                                strOpType = "Added";
                                strObjectName = "List";
                                strDetails = "[List] Added: " + listTitle;
                            }
                        }
                    }
                    else if (strOpType == "ListDeleted")
                    {
                        // On deletion, library versus list is decided only by these four template
                        // ids, not by BaseType as in the add branch. For example, id 101 gives
                        // "[Document Library] Deleted: Docs", while id 100 gives "[List] Deleted:
                        // Docs".
                        if (properties.TemplateId == 101 || properties.TemplateId == 115 || properties.TemplateId == 109 || properties.TemplateId == 119)
                        {
                            strOpType = "Deleted";
                            strObjectName = "Document Library";
                            strDetails = "[Document Library] Deleted: " + listTitle;
                        }
                        else
                        {
                            strOpType = "Deleted";
                            strObjectName = "List";
                            strDetails = "[List] Deleted: " + listTitle;
                        }
                    }
                }
                catch (Exception)
                { }
                // Quoting and writing happen after the try, so a row is still written even if
                // classification throws part way, using whatever labels were already set.
                listTitle = "'" + listTitle + "'";
                strOpType = "'" + strOpType + "'";
                strUserCtx = "'" + strUserCtx + "'";
                strURL = "'" + strURL + "'";
                strDetails = "'" + strDetails + "'";
                strObjectName = "'" + strObjectName + "'";
                Common.AddDataInTableSP_AUDIT0(listTitle, "", "", "", strUserCtx, strTime, strSiteName, strURL, strOpType, strObjectName, strDetails, "'null'");
                 
            }
               
        }
#endregion IT0 Logging methods




    }
}
