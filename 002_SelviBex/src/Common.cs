/*
 * Records audit events in two ways: as a tagged text file on local disk, or as a row inserted into
 * a SQL Server table through SMO. For the file path, AddDataInTableSP_AUDIT0 fills in placeholder
 * values, gets a new file path from CreateFilePath, and writes each field through
 * WriteStringToFIleWithTag. CreateFilePath also makes a one-time start-time marker file in the
 * same folder. GetTime and TrimDate are small string helpers for timestamps.
 */
#region Using directives
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.IO;
using System.Configuration;
using System.Text;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.Smo;




#endregion

namespace SelviBex
{
	/// <summary>
	/// Summary description for Common.
	/// </summary>
	public class Common
	{
		public Common()
		{
		}
		/// <summary>
		/// Builds a quoted timestamp from DateTime.Now. Month and day are not zero-padded, so month
		/// 3 and day 5 give "/3/5", while HH:mm:ss is always two digits per part.
		/// </summary>
		public static string GetTime()
		{
			
			// Drops cached culture data so the formatting below uses the current system settings.
			CultureInfo.CurrentCulture.ClearCachedData();
			string year, month, day, time,strFinalTime;
			year=DateTime.Now.Year.ToString();
			month=DateTime.Now.Month.ToString();
			day=DateTime.Now.Day.ToString();
			time=DateTime.Now.ToString(" HH:mm:ss");
			strFinalTime= "'"+year+"/"+month+"/"+day+time+"'";
			return strFinalTime;
		}
		/// <summary>
		/// Writes one audit record to its own new file. Each field is written as a tag with its
		/// value and no separators or newlines between tags.
		/// </summary>
		public static void AddDataInTableSP_AUDIT0(string strName,string strLocation,string strPermName,string strUserGroupName,string strWho,string strWhen,string strSiteName,string strSiteUrl,string strOperation,string strObjectType,string strDetails,string strAURL)
		{
			// Empty fields become the quoted text 'null'. The quotes are removed again when the
			// field is written.
			if(strName=="")
			{
				strName="'null'";
			}
			if(strLocation=="")
			{
				strLocation="'null'";
			}
			if(strPermName=="")
			{
				strPermName="'null'";
			}
			if(strUserGroupName=="")
			{
				strUserGroupName="'null'";
			}
			if(strSiteName=="")
			{
				strSiteName="null";
			}
			if(strSiteUrl=="")
			{
				strSiteUrl="'null'";
			}
			if(strOperation=="")
			{
				strOperation="'null'";
			}
			if(strDetails=="")
			{
				strDetails="'null'";
			}
			if(strObjectType=="")
			{
				strObjectType="'null'";
			}
			strSiteName="'"+strSiteName+"'";
			// A name that already contains an apostrophe is left as it is. This lets an input of
			// '' reach the early return below.
			if (!strName.Contains("'")) 
			{ 
				strName="'"+strName+"'"; 
			}
			
			// Called before the early returns, so the start-time marker file can be created even
			// when no record is written.
			string FilePath = Common.CreateFilePath(strWhen);
			if( strOperation == "''")
				return ;

			if( strName == "''")
				return ;

			if( strDetails == "''")
				return ;
			// Opens the file in append mode with UTF-16 encoding. The path holds a new GUID, so in
			// practice it is a new file.
			StreamWriter Fs = new StreamWriter(FilePath,true,Encoding.Unicode);
			WriteStringToFIleWithTag(Fs,"FILETAG","SPAudit0");
			WriteStringToFIleWithTag(Fs,"OPT",strOperation);
			WriteStringToFIleWithTag(Fs,"NAME",strName);
			WriteStringToFIleWithTag(Fs,"LOCATION",strLocation);
			WriteStringToFIleWithTag(Fs,"PERMNAME",strPermName);
			WriteStringToFIleWithTag(Fs,"UNAME",strUserGroupName);
			WriteStringToFIleWithTag(Fs,"GNAME","null");
			WriteStringToFIleWithTag(Fs,"WHO",strWho);
			WriteStringToFIleWithTag(Fs,"WHEN",strWhen);
			WriteStringToFIleWithTag(Fs,"SNAME",strSiteName);
			WriteStringToFIleWithTag(Fs,"OBJTYPE",strObjectType);
			WriteStringToFIleWithTag(Fs,"SURL",strSiteUrl);
			WriteStringToFIleWithTag(Fs,"DETAILS",strDetails);
			WriteStringToFIleWithTag(Fs,"AURL",strAURL);
			Fs.Close();
		}
		/// <summary>
		/// Inserts one row into SP_AUDIT1 with parameters. An empty details value is stored as the
		/// text null.
		/// </summary>
		public static void AddDataInTableSP_AUDIT1(string strName,string strURL, string strWho ,string strWhen ,string strPSiteName ,string strPSiteUrl ,string strOperation ,string strDetails)
		{
			
			if(strDetails=="")
			{
				strDetails="null";
			}
		
			Microsoft.SqlServer.Management.Smo.Server lserver = new Microsoft.SqlServer.Management.Smo.Server("sysazo93");
			if (lserver.ConnectionContext.IsOpen) {
				lserver.ConnectionContext.Disconnect();
			}
			// Uses SQL authentication, with the login and password read from the app settings.
			lserver.ConnectionContext.LoginSecure = false;
			lserver.ConnectionContext.Login = ConfigurationManager.AppSettings["SelviBex.SqlLogin"];
			lserver.ConnectionContext.Password = ConfigurationManager.AppSettings["SelviBex.SqlPassword"];
			lserver.ConnectionContext.Connect();

			Microsoft.SqlServer.Management.Smo.Database db = lserver.Databases["Sysazo_DB"];
			string Querry;
			
			Querry= @"insert into [Sysazo_DB].[dbo].[SP_AUDIT1] select @Name, @URL, @Who, @When, @PSiteName, @PSiteUrl, @Operation, @Details";
			Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand(Querry, lserver.ConnectionContext.SqlConnectionObject);
			Command.Parameters.AddWithValue("@Name", strName);
			Command.Parameters.AddWithValue("@URL", strURL);
			Command.Parameters.AddWithValue("@Who", strWho);
			Command.Parameters.AddWithValue("@When", strWhen);
			Command.Parameters.AddWithValue("@PSiteName", strPSiteName);
			Command.Parameters.AddWithValue("@PSiteUrl", strPSiteUrl);
			Command.Parameters.AddWithValue("@Operation", strOperation);
			Command.Parameters.AddWithValue("@Details", strDetails);
			// The finally block disconnects even if the insert throws. A failure in Connect
			// happens before this point and is not covered.
			try
			{
				Command.ExecuteNonQuery();
			}
			finally
			{
				lserver.ConnectionContext.Disconnect();
			}
		}
		/// <summary>
		/// Returns a new file path with no extension, in a TempPath folder at the root of the drive
		/// the application started from.
		/// </summary>
		public static string CreateFilePath(string strTime)
		{
			string LogFilePath= Application.StartupPath;
			// Takes the first character of the startup path as the drive letter.
			string LogFilePathDrive = LogFilePath.Substring(0,1);
			LogFilePathDrive = LogFilePathDrive +":\\TempPath";
			if (!Directory.Exists(LogFilePathDrive)) {
				Directory.CreateDirectory(LogFilePathDrive);
			}
			string strStartTimeFileName= LogFilePathDrive+ "\\startTime.txt";

			FileStream lfileStream ;
			Byte[] lArrayStartTime;
			// The marker file is written only once, so it keeps the strTime from the first call.
			if(!File.Exists(strStartTimeFileName)) 
			{
				lfileStream = File.OpenWrite(strStartTimeFileName);
				lArrayStartTime=Encoding.ASCII.GetBytes(strTime);
				lfileStream.Write(lArrayStartTime,0,lArrayStartTime.Length);
				lfileStream.Close();
			}

			string FileName = System.Guid.NewGuid().ToString();
			LogFilePathDrive=LogFilePathDrive+"\\"+FileName;
			return LogFilePathDrive;
		}
		/// <summary>
		/// Returns the text before the first space. With no space, IndexOf gives -1 and Substring
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		public static string TrimDate(string str)
		{
			int Pos = str.IndexOf(" ");
			string txt1 = str.Substring(0,Pos);
			return txt1;
			
		}
		/// <summary>
		/// Strips every apostrophe from the value, then writes it as &lt;TAG&gt;value&lt;/TAG&gt;.
		/// </summary>
		public static void WriteStringToFIleWithTag(StreamWriter Fs, string strTitle,string strTitleValue)
		{
			strTitleValue= strTitleValue.Replace("'","");
			// An SNAME that is empty after stripping gets a fixed default site name.
			if(strTitle== "SNAME")
			{
				if(strTitleValue== "")
				{
					strTitleValue="Centeral Administration";
				}
				
			}
			string str;
			str = "<" + strTitle+">" + strTitleValue + "</"+strTitle+">";
			Fs.Write(str);
			
		}
	}
}
