/*
 * Records site and site collection changes. SiteDeleting, WebDeleting and WebMoving store the
 * client address from the HttpContext captured at construction, then call LogWebEvents.
 * LogWebEvents reads event properties, each in its own try, derives a collection label, URLs,
 * operation text and details, quotes them and passes one row to Common.AddDataInTableSP_AUDIT0.
 * WebAdding instead calls LogWebEventProperties, which appends tagged lines to a text file named
 * by Common.CreateFilePath from the current date and time. Each handler sets clientIP before its
 * logging method runs, and that order is what lets the file log include the address.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;
using System.Web;
using System.Web.Security;

namespace SelviBex.WebEvents
{
    // IT0 WebEvents,IT0 (Web events have Web Level changes occurred, such as site collection deleting ,site deleting , site adding, site moving is tracked in this event receiver)
  
    public class WebEvents : SPWebEventReceiver
    {
        /// <summary>
        /// An instance field that each handler writes before logging. Only LogWebEventProperties
        /// reads it, as the IP tag, and it stays empty if the address lookup failed.
        /// </summary>
        string clientIP = "";
       
        /// <summary>
        /// Set in the constructor from HttpContext.Current. When no request is current this is
        /// null, and the Request reads in the handlers throw into their empty catch.
        /// </summary>
        HttpContext hContext;
        
       
        public WebEvents()
        {
            hContext = HttpContext.Current;
        }


        #region for IT0 Tracker

    
        public override void SiteDeleting(SPWebEventProperties properties)
        {
            try
            {
                // Getting Client IP via HttpContext
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception)
            { }
            LogWebEvents(properties);
        }

        public override void WebDeleting(SPWebEventProperties properties)
        {
            try
            {
                // Getting Client IP via HttpContext
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception)
            { }
            LogWebEvents(properties);
        }

        /// <summary>
        /// The inner braces only group the body. LogWebEvents records the move with both the old
        /// and the new URL.
        /// </summary>
        public override void WebMoving(SPWebEventProperties properties)
        {
            {
              try
              {
                  // Getting Client IP via HttpContext
                  clientIP = hContext.Request.UserHostAddress;
              }
              catch (Exception)
              { }
                LogWebEvents(properties);
            }
        }

        public override void WebAdding(SPWebEventProperties properties)
        {
            try
            {
                // Getting Client IP via HttpContext
                clientIP = hContext.Request.UserHostAddress;
            }
            catch (Exception)
            { }
            // Unlike the other handlers, a new site goes to the text log through
            // LogWebEventProperties rather than to the database row.
            LogWebEventProperties(properties);
        }

        /// <summary>
        /// This and the following three overrides do nothing, so a completed change adds no second
        /// entry.
        /// </summary>
        public override void SiteDeleted(SPWebEventProperties properties)
        {
        }

        public override void WebDeleted(SPWebEventProperties properties)
        {
        }

        public override void WebMoved(SPWebEventProperties properties)
        {
        }

        public override void WebProvisioned(SPWebEventProperties properties)
        {
        }

        #endregion for IT0 Tracker

        #region IT0 tracker methods


        /// <summary>
        /// Builds one database audit row for a site created, deleted or moved, or a site collection
        /// deleted. The "null" defaults are literal text and are written as such when the code
        /// below does not overwrite them.
        /// </summary>
        private void LogWebEvents(SPWebEventProperties properties)
        {
            // Default Values are set for Some variables as they may  not found while accessing to Property values.
            string fullURLAdd = "";
            string moveURLAdd = "";
           
            string siteName = "";
            string Dbname = "";
            string opType = "";
            // Stays the unquoted word null if the display name cannot be read; otherwise it is
            // quoted a few lines below.
            string UserName = "null";
            string sitecolUrl = "";

            string strSiteName = "null";
            string strUrl = "null";
            string strSiteCollection = "null";
            string strSiteCollectionUrl = "null";
            string changedTime = "";
            string details = "null";
            string objName = "";
            string isChange = "'null'";

            changedTime = Common.GetTime();
            string webTitle = "";
            try
            {
                webTitle = properties.Web.Title.ToString();
            }
            catch (Exception)
            {
            }

            try
            {
                fullURLAdd = properties.FullUrl;
            }
            catch (Exception)
            {
            }

            try
            {
                moveURLAdd = properties.NewServerRelativeUrl;
            }
            catch (Exception)
            {
            }

            try
            {
                siteName = properties.Web.Title.ToString();
            }
            catch (Exception)
            {
            }

            try
            {
                opType = properties.EventType.ToString();
            }
            catch (Exception)
            {
            }

            try
            {
                UserName = properties.UserDisplayName.ToString();
                UserName = "'" + UserName + "'";
            }
            catch (Exception)
            {
            }

            try
            {
                sitecolUrl = properties.Web.Url.ToString();
            }
            catch (Exception)
            {
            }

            try
            {
                string sRedirectUrl = properties.RedirectUrl.ToString();
            }
            catch (Exception)
            { }


            try
            {
                string sRelativeUrl = properties.ServerRelativeUrl.ToString();
            }
            catch (Exception)
            { }
            
            try
            {
                // The content database is first read through the parent web. For a web with no
                // parent this throws, and the next block falls back to the web's own site.
                Dbname = properties.Web.ParentWeb.Site.ContentDatabase.ToString();
            } 
           
            catch (Exception)
            {
              
            }
           
            try
            {
                 // The fallback runs only when the first read left Dbname empty.
                 if (Dbname == "")
                 {
                     Dbname = properties.Web.Site.ContentDatabase.ToString();
                 }
                }
            catch (Exception)
            {

            }

            
            // For WebAdding, the "SPContentDatabase Name=" prefix is stripped, so
            // "SPContentDatabase Name=Content1" becomes "Content1" in the collection column. The
            // URL column takes the new server-relative URL. Other events use the web title and its
            // full URL.
            if (properties.EventType.ToString() == "WebAdding")
            {
                Dbname = Dbname.Replace("SPContentDatabase Name=", "");
                strSiteCollection = Dbname;
                strUrl = moveURLAdd;


            }

            else
            {
                strSiteCollection = webTitle;
                strUrl = fullURLAdd;
            }

            

            // For WebDeleting, the site name and site URL come from the parent web. If reading
            // them fails, both keep their literal "null" defaults.
            if (properties.EventType.ToString() == "WebDeleting")
            {
                try
                {
                    strSiteName = properties.Web.ParentWeb.Title.ToString();
                    strSiteCollectionUrl = properties.Web.ParentWeb.Url.ToString();
                }
                catch (Exception)
                {
                }
            }
            else
            {
                strSiteName = webTitle;
                strSiteCollectionUrl = sitecolUrl;
            }





            // Raw event names are mapped to short labels. Any other event type keeps its raw name,
            // an empty object name and details of "null".
            if (opType == "WebAdding")
            {
                opType = "Created";
                objName = "Site";
                details = "[Site] Created: " + strSiteCollection;
            }
            else if (opType == "WebDeleting")
            {
                opType = "Deleted";
                objName = "Site";
                details = "[Site] Deleted: " + strSiteCollection;
            }
            else if (opType == "WebMoving")
            {
                // isChange receives the quoted old full URL, and strUrl is replaced by the new
                // server-relative URL, so the URL column shows the destination while isChange
                // keeps the source.
                opType = "Moved";
                objName = "Site Content and Structure";
                details = "[" + strSiteCollection + "] Moved<SLASH_R><SLASH_N> From: " + strUrl + "<SLASH_R><SLASH_N> To: " + moveURLAdd;
                isChange = "'" + strUrl + "'";
                strUrl = moveURLAdd;
            }
            else if (opType == "SiteDeleting")
            {
                opType = "Deleted";
                objName = "Site Collection";
                details = "[Site Collection] Deleted: " + strSiteCollection;
            }


            opType = "'" + opType + "'";


            // A URL property that came back null is passed on as null rather than quoted.
            if (strUrl != null)
            {
                strUrl = "'" + strUrl + "'";
            }

            if (strSiteCollectionUrl != null)
            {
                strSiteCollectionUrl = "'" + strSiteCollectionUrl + "'";
            }

            
            // details and objName are quoted, but strSiteCollection and strSiteName are passed
            // without quotes.
            details = "'" + details + "'";
            objName = "'" + objName + "'";

            // Sending logging values to data base.

            Common.AddDataInTableSP_AUDIT0(strSiteCollection, strUrl, "", "", UserName, changedTime, strSiteName, strSiteCollectionUrl, opType, objName, details, isChange);

        }

        /// <summary>
        /// Returns a display label for the four event names handled in this class and the text null
        /// for any other name.
        /// </summary>
        private string GetOperationName(string strOperation)
        {
            string strOperationName = "null";
            if (strOperation == "WebDeleting")
            {
                strOperationName = "Site Deleted";
            }
            else if (strOperation == "WebAdding")
            {
                strOperationName = "Site Created";
            }
            else if (strOperation == "WebMoving")
            {
                strOperationName = "Site Move";
            }
            else if (strOperation == "SiteDeleting")
            {
                strOperationName = "Site Collection Deleted";
            }

            return strOperationName;
        }

        /// <summary>
        /// Appends tagged lines to a text file for a new site, in a fixed order: OPT, BURL, AURL,
        /// UN, TIME, SITENAME, SURL, DETAILS, IP. The file is opened in append mode as UTF-16 and
        /// closed after the last tag.
        /// </summary>
        private void LogWebEventProperties(SPWebEventProperties properties)    // Logging properties in text format
        {
            // Default Values are set for Some variables as they may  not found while accessing to Property values.
            string fullURLAdd = "";
            string moveURLAdd = "";
            string dateValue = "";
           
            string siteName = "";
            string Dbname = "";
            string opType = "";
            string UserName = "";
            string sitecolUrl = "";

            
            // Clears cached culture and time zone data so the date parts read below reflect
            // current system settings.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();

            string m, d, t, y;
            System.IO.StreamWriter logStream;
            string strFilePath;
            y = DateTime.Now.Year.ToString();
            m = DateTime.Now.Month.ToString();

            d = DateTime.Now.Day.ToString();

            t = DateTime.Now.ToString(" HH:mm:ss");
            // Month and day are not zero-padded. For example, month 3 and day 7 give "3/7/"
            // followed by the year and a time such as " 14:05:09".
            dateValue = m + "/" + d + "/" + y + t;
            strFilePath = Common.CreateFilePath(dateValue);

            logStream = new System.IO.StreamWriter(strFilePath, true, System.Text.Encoding.Unicode);

            string webTitle = "";
            try
            {
                webTitle = properties.Web.Title.ToString();
            }
            catch (Exception)
            {
            }

            try
            {
                fullURLAdd = properties.FullUrl;
            }
            catch (Exception)
            {
            }

            try
            {
                moveURLAdd = properties.NewServerRelativeUrl;
            }
            catch (Exception)
            {
            }

            try
            {
                siteName = properties.Web.Title.ToString();
            }
            catch (Exception)
            {
            }

            try
            {
                opType = properties.EventType.ToString();
            }
            catch (Exception)
            {
            }

            try
            {
                UserName = properties.UserDisplayName;
            }
            catch (Exception)
            {
            }

            try
            {
                sitecolUrl = properties.Web.Url.ToString();
            }
            catch (Exception)
            {
            }

            try
            {
                string sRedirectUrl = properties.RedirectUrl.ToString();
            }
            catch (Exception)
            { }


            try
            {
                string sRelativeUrl = properties.ServerRelativeUrl.ToString();
            }
            catch (Exception)
            { }

            try
            {
                Dbname = properties.Web.ParentWeb.Site.ContentDatabase.ToString();
            }
            catch (Exception)
            {
               
            }

            try
            {
                if (Dbname == "")
                {
                    Dbname = properties.Web.Site.ContentDatabase.ToString();
                }
            }
            catch (Exception)
            {

            }

            // WebAdding is the only handler in this class that calls this method, so in practice
            // this branch runs. BURL gets the raw ContentDatabase text with its prefix kept,
            // unlike LogWebEvents, and AURL gets the new server-relative URL.
            if (properties.EventType.ToString() == "WebAdding")
            {
                Common.WriteStringToFIleWithTag(logStream, "OPT", opType);
                Common.WriteStringToFIleWithTag(logStream, "BURL", Dbname);
                Common.WriteStringToFIleWithTag(logStream, "AURL", moveURLAdd);
            }

            else
            {
                Common.WriteStringToFIleWithTag(logStream, "OPT", opType);
                Common.WriteStringToFIleWithTag(logStream, "BURL", webTitle);
                Common.WriteStringToFIleWithTag(logStream, "AURL", fullURLAdd);
            }

            Common.WriteStringToFIleWithTag(logStream, "UN", UserName);
            Common.WriteStringToFIleWithTag(logStream, "TIME", dateValue);
            if (properties.EventType.ToString() == "WebDeleting")
            {
                try
                {
                    Common.WriteStringToFIleWithTag(logStream, "SITENAME", properties.Web.ParentWeb.Title.ToString());
                    Common.WriteStringToFIleWithTag(logStream, "SURL", properties.Web.ParentWeb.Url.ToString());
                }
                catch (Exception)
                {
                   
                }

            }
            else
            {
                Common.WriteStringToFIleWithTag(logStream, "SITENAME", siteName);
                Common.WriteStringToFIleWithTag(logStream, "SURL", sitecolUrl);
            }
            // DETAILS repeats the new server-relative URL, and IP is the address the handler
            // stored just before calling this method.
            Common.WriteStringToFIleWithTag(logStream, "DETAILS", moveURLAdd);
            Common.WriteStringToFIleWithTag(logStream, "IP", clientIP);
            logStream.Close();
        }

        #endregion IT0 tracker methods
    }
}
