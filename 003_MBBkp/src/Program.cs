/*
 * Polls for a trigger file under the Windows directory and, each time it appears, runs an embedded
 * PowerShell script that writes Exchange status reports into that folder. Main builds the script
 * text, the Command and the paths once, then checks every two seconds. On a trigger it deletes the
 * file, binds the report folder to the script's LogPathName parameter, runs it in one reused
 * runspace, and then unbinds the parameter so the shared Command can run again. The loop ends when
 * a marker file exists or after 1001 polls, and any exception is shown in a message box.
 */
using System;
using System.Management.Automation.Runspaces;
using System.Windows.Forms;

namespace MBBkp
{
    /// <summary>
    /// Holds only the entry point, with no fields. All state lives in locals of Main, which persist
    /// for the whole polling loop.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Takes no input from args. Everything is driven by files under %windir%, and the method
        /// returns only when the loop breaks or an exception reaches the catch.
        /// </summary>
        private static void Main(string[] args)
        {
            // One try covers setup, the loop and cleanup. A failure in any script run leaves the
            // loop at once and goes to the catch, so no later trigger is served in that process.
            try
            {
// The script loads the Exchange snap-ins if absent and finds the local server by matching its FQDN
// against get-exchangeserver. It then writes separate reports into $LogPathName on backup age,
// mailbox and public folder databases, replication, server info, MAPI, queues and RPC/OWA
// counters. Each report is written only if its file is missing, so an existing report is kept.
// ExchCol.dat is written on every run, last. EDB length divided by 1024KB gives MB; disk bytes
// divided by 1073741824 (2^30) give GB, so 536870912000 bytes gives 500. A queue type with several
// queues sums MessageCount; with none it reports 0.
string script = "PARAM\r\n" +
"(\r\n" +
"	[PARAMETER(Mandatory=$TRUE)]\r\n" +
"	$LogPathName\r\n" +
")\r\n" +
"   \r\n" +
"if(!(Get-PSSnapin | Where-Object { $_.name -eq \"Microsoft.Exchange.Management.Powershell.Admin\"})) {\r\n" +
"    Add-PSSnapin \"Microsoft.Exchange.Management.Powershell.Admin\"\r\n" +
"    }\r\n" +
"\r\n" +
"if(!(Get-PSSnapin | Where-Object { $_.name -eq \"Microsoft.Exchange.Management.Powershell.E2010\"})) {\r\n" +
"    Add-PSSnapin \"Microsoft.Exchange.Management.Powershell.E2010\"\r\n" +
"    }\r\n" +
"\r\n" +
"\r\n" +
"$ExchangeVer = \"\"\r\n" +
"if((Get-PSSnapin | Where-Object { $_.name -eq \"Microsoft.Exchange.Management.Powershell.Admin\"})) {\r\n" +
"    $ExchangeVer = \"Exchange2007\"\r\n" +
"    }\r\n" +
"$cpuS = @(Get-WmiObject -ComputerName localhost Win32_Processor)[0]\r\n" +
"$FileName = $cpuS.SystemName\r\n" +
"$ExchServerName = $cpuS.SystemName\r\n" +
"\r\n" +
"function checkExchangeDatabaseBackups($strServer){\r\n" +
"	\r\n" +
"	# These can be set to $True if you use them\r\n" +
"	\r\n" +
"	$CheckIncs = $false\r\n" +
"	$CheckDiffs = $false\r\n" +
"	\r\n" +
"	$DatabaseBackupInfo = @()\r\n" +
"\r\n" +
"    $FileExists = (Test-Path $LogPathName\\$FileName.DBBkp.Txt)\r\n" +
"    if(!$FileExists) {\r\n" +
"	$Svrs = Get-MailboxDatabase -Server $strServer -Status\r\n" +
"	\r\n" +
"	foreach($svr in $Svrs){\r\n" +
"	\r\n" +
"		if($svr.LastFullbackup -eq $null -and $svr.LastIncrementalBackup -eq $null -and $svr.LastDifferentialBackup -eq $null -and $svr.Mounted -eq $true){\r\n" +
"			$DatabaseBackupInfo += \"Exchange Server Mailbox Database: $SVR has NEVER been backed up\"\r\n" +
"		}else{\r\n" +
"		\r\n" +
"			if($svr.LastFullBackup -ne $null){\r\n" +
"				$elapsedTime = New-TimeSpan $($svr.LastFullBackup) $(Get-Date)\r\n" +
"			\r\n" +
"				if($elapsedTime.days -gt 0){\r\n" +
"					$DatabaseBackupInfo += \"Exchange Server Mailbox Database: $SVR was last backed up $($elapsedTime.days) days ago\"\r\n" +
"				}\r\n" +
"			}\r\n" +
"			if($svr.LastIncrementalBackup -ne $null){\r\n" +
"				\r\n" +
"				if($CheckIncs -eq $true){\r\n" +
"					$elapsedTime = New-TimeSpan $($svr.LastIncrementalBackup) $(Get-Date)\r\n" +
"			\r\n" +
"					if($elapsedTime.days -gt 0){\r\n" +
"						$DatabaseBackupInfo += \"Exchange Server Mailbox Database: $SVR last Incremental backup was $($elapsedTime.days) days ago\"\r\n" +
"					}\r\n" +
"				}\r\n" +
"			}else{\r\n" +
"				$DatabaseBackupInfo += \"Exchange Server Mailbox Database: $SVR No Incremental backup information found\"\r\n" +
"			}\r\n" +
"			if($svr.LastDifferentialBackup -ne $null){\r\n" +
"				\r\n" +
"				if($CheckDiffs -eq $true){\r\n" +
"					$elapsedTime = New-TimeSpan $($svr.LastDifferentialBackup) $(Get-Date)\r\n" +
"			\r\n" +
"					if($elapsedTime.days -gt 0){\r\n" +
"						$DatabaseBackupInfo += \"Exchange Server Mailbox Database: $SVR last Differential backup was $($elapsedTime.days) days ago\"\r\n" +
"					}\r\n" +
"				}\r\n" +
"			}else{\r\n" +
"				$DatabaseBackupInfo += \"Exchange Server Mailbox Database: $SVR No Differential backup information found\"\r\n" +
"			}\r\n" +
"		}\r\n" +
"	}\r\n" +
"\r\n" +
"        $DatabaseBackupInfo | out-File $LogPathName\\$FileName.DBBkp.Txt\r\n" +
"    }\r\n" +
"}\r\n" +
"\r\n" +
"$sname = [System.Net.Dns]::GetHostByName(($env:computerName))\r\n" +
"$sFQDN = $sname.HostName\r\n" +
"$ExchServers = get-exchangeserver\r\n" +
"$eserver = \"\"\r\n" +
"foreach($srv in $ExchServers)\r\n" +
"{\r\n" +
"    if($srv.Fqdn -eq $sFQDN)\r\n" +
"    {\r\n" +
"        $eserver = $srv.name\r\n" +
"        break\r\n" +
"    }\r\n" +
"}\r\n" +
"checkExchangeDatabaseBackups $eserver\r\n" +
"\r\n" +
"$MDB = Get-MailboxDatabase  -Status | where { $_.ServerName -eq \"$eserver\" } \r\n" +
"$DBName = \"\"\r\n" +
"$Msg = \"Server Name : \" + $FileName \r\n" +
"\r\n" +
"foreach($MxDB in $MDB)\r\n" +
"{\r\n" +
"    $DBGUID = $MxDB.Guid\r\n" +
"    if($MxDB.Mounted -eq $False)\r\n" +
"    {\r\n" +
"        $Msg = $Msg + \"`r`nMailbox Database Name : \" + $MxDB.Name\r\n" +
"        $dbSize = Get-ChildItem $MxDB.EdbFilePath\r\n" +
"        $DBArr = ($MxDB.EdbFilePath -split ':')\r\n" +
"        $DBDrive = $DBArr[0] + \":\"\r\n" +
"        $fixedDisks = Get-WmiObject -ComputerName localhost -Class Win32_LogicalDisk -Filter \"DeviceID = '$DBDrive'\"\r\n" +
"        [float]$sizeDisk = $fixedDisks.size\r\n" +
"        $szGB = [Math]::Round($sizeDisk / 1073741824, 2)\r\n" +
"        $Size = $dbSize.Length/1024KB\r\n" +
"        $ss = $Size.ToString()\r\n" +
"        $Msg = $Msg + \"`r`nDatabase State : Dismounted\" + \"`r`nEDB File Path : \" + $MxDB.EdbFilePath\r\n" +
"        $Msg = $Msg + \"`r`nDB Size : \" + $ss + \" (MB)\"\r\n" +
"        $Msg = $Msg + \"`r`nDisk Size : \" + $szGB + \" (GB)\"\r\n" +
"        $Msg = $Msg + \"`r`nTotal Mailboxes : <Failed to get mailboxes>`r`n\"\r\n" +
"    }\r\n" +
"\r\n" +
"    if($MxDB.Mounted)\r\n" +
"    {\r\n" +
"        $DB = Get-MailboxDatabase -identity $MxDB.name\r\n" +
"        if($DB -ne $null)\r\n" +
"        {\r\n" +
"            $dbName = $DB.name\r\n" +
"            $CountMbs = (get-mailbox -database $dbName).count\r\n" +
"            $Msg = $Msg + \"`r`nMailbox Database Name : \" + $MxDB.Name\r\n" +
"            $dbSize = Get-ChildItem $MxDB.EdbFilePath\r\n" +
"            $DBArr = ($MxDB.EdbFilePath -split ':')\r\n" +
"            $DBDrive = $DBArr[0] + \":\"\r\n" +
"            $fixedDisks = Get-WmiObject -ComputerName localhost -Class Win32_LogicalDisk -Filter \"DeviceID = '$DBDrive'\"\r\n" +
"            [float]$sizeDisk = $fixedDisks.size\r\n" +
"            $szGB = [Math]::Round($sizeDisk / 1073741824, 2)\r\n" +
"            $Size = $dbSize.Length/1024KB\r\n" +
"            $ss = $Size.ToString()\r\n" +
"            $Msg = $Msg + \"`r`nDatabase State : Mounted\" + \"`r`nEDB File Path : \" + $MxDB.EdbFilePath\r\n" +
"            $Msg = $Msg + \"`r`nDB Size : \" + $ss + \" (MB)\"\r\n" +
"            $Msg = $Msg + \"`r`nDisk Size : \" + $szGB + \" (GB)\"\r\n" +
"            $Msg = $Msg + \"`r`nTotal Mailboxes : \" + $CountMbs  + \"`r`n\"\r\n" +
"        }\r\n" +
"    }\r\n" +
"}\r\n" +
"\r\n" +
"$FileExists = (Test-Path $LogPathName\\Exchange.mbdb.txt)\r\n" +
"if(!$FileExists)\r\n" +
"{\r\n" +
"    $Msg | out-file $LogPathName\\Exchange.mbdb.txt\r\n" +
"}\r\n" +
"\r\n" +
"$Msg = \"\"\r\n" +
"$PFD = Get-PublicFolderDatabase -Status | where { $_.ServerName -eq \"$eserver\" } \r\n" +
"$Msg = \"Server Name : \" + $FileName \r\n" +
"foreach($PDB in $PFD)\r\n" +
"{\r\n" +
"    $DBGUID = $PDB.Guid\r\n" +
"    if($PDB.Mounted -eq $False)\r\n" +
"    {\r\n" +
"        $Msg = $Msg + \"`r`nMailbox Database Name : \" + $PDB.Name\r\n" +
"        $dbSize = Get-ChildItem $PDB.EdbFilePath\r\n" +
"        $DBArr = ($PDB.EdbFilePath -split ':')\r\n" +
"        $DBDrive = $DBArr[0] + \":\"\r\n" +
"        $fixedDisks = Get-WmiObject -ComputerName localhost -Class Win32_LogicalDisk -Filter \"DeviceID = '$DBDrive'\"\r\n" +
"        [float]$sizeDisk = $fixedDisks.size\r\n" +
"        $szGB = [Math]::Round($sizeDisk / 1073741824, 2)\r\n" +
"        $Size = $dbSize.Length/1024KB\r\n" +
"        $ss = $Size.ToString()\r\n" +
"        $Msg = $Msg + \"`r`nDatabase State : Dismounted\" + \"`r`nEDB File Path : \" + $PDB.EdbFilePath\r\n" +
"        $Msg = $Msg + \"`r`nDB Size : \" + $ss + \" (MB)\"\r\n" +
"        $Msg = $Msg + \"`r`nDisk Size : \" + $szGB + \" (GB)`r`n\"\r\n" +
"    }\r\n" +
"\r\n" +
"    if($PDB.Mounted)\r\n" +
"    {\r\n" +
"        $Msg = $Msg + \"`r`nMailbox Database Name : \" + $PDB.Name\r\n" +
"        $dbSize = Get-ChildItem $PDB.EdbFilePath\r\n" +
"        $DBArr = ($PDB.EdbFilePath -split ':')\r\n" +
"        $DBDrive = $DBArr[0] + \":\"\r\n" +
"        $fixedDisks = Get-WmiObject -ComputerName localhost -Class Win32_LogicalDisk -Filter \"DeviceID = '$DBDrive'\"\r\n" +
"        [float]$sizeDisk = $fixedDisks.size\r\n" +
"        $szGB = [Math]::Round($sizeDisk / 1073741824, 2)\r\n" +
"        $Size = $dbSize.Length/1024KB\r\n" +
"        $ss = $Size.ToString()\r\n" +
"        $Msg = $Msg + \"`r`nDatabase State : Mounted\" + \"`r`nEDB File Path : \" + $PDB.EdbFilePath\r\n" +
"        $Msg = $Msg + \"`r`nDB Size : \" + $ss + \" (MB)\"\r\n" +
"        $Msg = $Msg + \"`r`nDisk Size : \" + $szGB + \" (GB)`r`n\"\r\n" +
"    }\r\n" +
"}\r\n" +
"\r\n" +
"$FileExists = (Test-Path $LogPathName\\Exchange.pfdb.txt)\r\n" +
"if(!$FileExists)\r\n" +
"{\r\n" +
"    $Msg | out-file $LogPathName\\Exchange.pfdb.txt\r\n" +
"}\r\n" +
"\r\n" +
"$FileExists = (Test-Path $LogPathName\\$FileName.Rep.Txt)\r\n" +
"if(!$FileExists)\r\n" +
"{\r\n" +
"    $replication_checks = Test-ReplicationHealth\r\n" +
"    if($replication_checks -ne $null)\r\n" +
"    {\r\n" +
"        New-Item $LogPathName\\$FileName.Rep.Txt -type file\r\n" +
"        foreach($rep in $replication_checks)\r\n" +
"        {\r\n" +
"            $Val = \"Exchange Server : \" + $rep.Server + \"`r`nTest Name : \" + $rep.check + \"`r`nDescription : \" + $rep.CheckDescription + \"`r`nResult : \" + $rep.Result  + \"`r`nError : \" + $rep.Error + \"`r`n\"\r\n" +
"            $Val | out-file $LogPathName\\$FileName.Rep.Txt -append\r\n" +
"        }\r\n" +
"    }\r\n" +
"}\r\n" +
"\r\n" +
"$FileExists = (Test-Path $LogPathName\\$FileName.ExchInfo.Txt)\r\n" +
"if(!$FileExists)\r\n" +
"{\r\n" +
"    $info = Get-ExchangeServer -identity $ExchServerName\r\n" +
"    $val = \"Server Name : \" + $info.Name + \"`r`nServer Version : \" + $info.AdminDisplayVersion + \"`r`nServer Roles : \" + $info.ServerRole + \"`r`nData Path : \" + $info.DataPath + \"`r`nFQDN : \" + $info.Fqdn + \"`r`nDomain Name : \" + $info.Domain\r\n" +
"    $val | out-file $LogPathName\\$FileName.ExchInfo.Txt\r\n" +
"}\r\n" +
"\r\n" +
"$FileExists = (Test-Path $LogPathName\\$FileName.Mapi.Txt)\r\n" +
"if(!$FileExists)\r\n" +
"{\r\n" +
"    $Mapi_checks = Test-MAPIConnectivity\r\n" +
"    if($Mapi_checks -ne $null)\r\n" +
"    {\r\n" +
"        New-Item $LogPathName\\$FileName.Mapi.Txt -type file\r\n" +
"        foreach($mapi in $Mapi_checks)\r\n" +
"        {\r\n" +
"            $Val = \"Exchange Server : \" + $mapi.Server + \"`r`nDatabase : \" + $mapi.Database + \"`r`nResult : \" + $mapi.Result + \"`r`nLatency : \" + $mapi.Latency  + \"`r`nError : \" + $mapi.Error  + \"`r`n\"\r\n" +
"            $Val | out-file $LogPathName\\$FileName.Mapi.Txt -append\r\n" +
"        }\r\n" +
"    }\r\n" +
"}\r\n" +
"\r\n" +
"$FileExists = (Test-Path $LogPathName\\$FileName.queues.txt)\r\n" +
"if(!$FileExists)\r\n" +
"{\r\n" +
"    $SubQueues = Get-Queue -Server localhost | Where { $_.DeliveryType -like \"*Submission\"}\r\n" +
"    $Msg = \"Server Name : \" + $FileName\r\n" +
"    if($SubQueues -ne $null)\r\n" +
"    {\r\n" +
"        if($SubQueues.Count -lt 2)\r\n" +
"        {\r\n" +
"           $Msg = $Msg + \"`r`nSubmission Queue Length : \" + $SubQueues.MessageCount.ToString()\r\n" +
"        }\r\n" +
"        if($SubQueues.Count -gt 1)\r\n" +
"        {\r\n" +
"           $total = 0\r\n" +
"           foreach($mm in $SubQueues)\r\n" +
"           {\r\n" +
"             $total = $total + $mm.MessageCount\r\n" +
"           }\r\n" +
"           $Msg = $Msg + \"`r`nSubmission Queue Length : \" + $total.ToString()\r\n" +
"        }\r\n" +
"    }\r\n" +
"    else\r\n" +
"    {\r\n" +
"        $Msg = $Msg + \"`r`nSubmission Queue Length : 0\"\r\n" +
"    }\r\n" +
"\r\n" +
"    $NSMTPQueues = Get-Queue -Server localhost | Where { $_.DeliveryType -eq \"MapiDelivery\"}\r\n" +
"    if($NSMTPQueues -ne $null)\r\n" +
"    {\r\n" +
"           if($NSMTPQueues.Count -lt 2)\r\n" +
"           {\r\n" +
"                $Msg = $Msg + \"`r`nTotal Mapi Delivery Queue Length : \" + $NSMTPQueues.MessageCount.ToString()\r\n" +
"           }\r\n" +
"           if($NSMTPQueues.Count -gt 1)\r\n" +
"           {\r\n" +
"              \r\n" +
"               $t1 = 0\r\n" +
"               foreach($mm in $NSMTPQueues)\r\n" +
"               {\r\n" +
"                 $t1 = $t1 + $mm.MessageCount\r\n" +
"               }\r\n" +
"               $Msg = $Msg + \"`r`nTotal Mapi Delivery Queue Length : \" + $t1.ToString()\r\n" +
"           }\r\n" +
"    }\r\n" +
"    else\r\n" +
"    {\r\n" +
"            $Msg = $Msg + \"`r`nTotal Mapi Delivery Queue Length : 0\"\r\n" +
"    }\r\n" +
"\r\n" +
"       \r\n" +
"    $UrQueues = Get-Queue -Server localhost | Where { $_.DeliveryType -eq \"Unreachable\"}\r\n" +
"    if($UrQueues -ne $null)\r\n" +
"    {\r\n" +
"           if($UrQueues.Count -lt 2)\r\n" +
"           {\r\n" +
"                $Msg = $Msg + \"`r`nTotal Unreachable Delivery Queue Length : \" + $UrQueues.MessageCount.ToString()\r\n" +
"           }\r\n" +
"           if($UrQueues.Count -gt 1)\r\n" +
"           {\r\n" +
"               $t2 = 0\r\n" +
"               foreach($mm in $UrQueues)\r\n" +
"               {\r\n" +
"                 $t2 = $t2 + $mm.MessageCount\r\n" +
"               }\r\n" +
"               $Msg = $Msg + \"`r`nTotal Unreachable Delivery Queue Length : \" + $t2.ToString()\r\n" +
"           }\r\n" +
"    }\r\n" +
"    else\r\n" +
"    {\r\n" +
"           $Msg = $Msg + \"`r`nTotal Unreachable Delivery Queue Length : 0\"\r\n" +
"    }\r\n" +
"\r\n" +
"    $Msg | out-File $LogPathName\\$FileName.queues.txt\r\n" +
"}\r\n" +
"\r\n" +
"function Get-CASActiveUsers {\r\n" +
"  [CmdletBinding()]\r\n" +
"    param(\r\n" +
"    [Parameter(Position=0, ParameterSetName=\"Value\", Mandatory=$true)]\r\n" +
"    [String[]]$ComputerName,\r\n" +
"    [Parameter(Position=0, ParameterSetName=\"Pipeline\", ValueFromPipelineByPropertyName=$true, Mandatory=$true)]\r\n" +
"    [String]$Name\r\n" +
"  )\r\n" +
"\r\n" +
"  process {\r\n" +
"    switch($PsCmdlet.ParameterSetName) {\r\n" +
"      \"Value\" {$servers = $ComputerName}\r\n" +
"      \"Pipeline\" {$servers = $Name}\r\n" +
"    }\r\n" +
"    $servers | %{\r\n" +
"      $RPC = Get-Counter \"\\\\localhost\\MSExchange Rpcclientaccess\\User Count\"\r\n" +
"      $OWA = Get-Counter \"\\\\localhost\\MSExchange OWA\\Current Unique Users\"\r\n" +
"      New-Object PSObject -Property @{\r\n" +
"        Server = $_\r\n" +
"        \"RPC Client Access\" = $RPC.CounterSamples[0].CookedValue\r\n" +
"        \"Outlook Web App\" = $OWA.CounterSamples[0].CookedValue\r\n" +
"      }\r\n" +
"    }\r\n" +
"  }\r\n" +
"}\r\n" +
"\r\n" +
"$comp = Get-WmiObject -class win32_operatingsystem -computer localhost\r\n" +
"$serverName = $comp.CSName.ToString()\r\n" +
"$FileExists = (Test-Path $LogPathName\\$FileName.UsrRpcInfo.Txt)\r\n" +
"if(!$FileExists)\r\n" +
"{\r\n" +
"     try\r\n" +
"    {\r\n" +
"        $emails = \"0\"\r\n" +
"        $emails_s = $emails.ToString()\r\n" +
"        $emails_s = $emails_s.TrimStart(\"`r\")\r\n" +
"        $emails_s = $emails_s.TrimStart(\"`n\")\r\n" +
"        $RPCReq = Get-Counter \"\\\\localhost\\MSExchange Rpcclientaccess\\RPC Requests\"  | Foreach { $_.CounterSamples[0].CookedValue }\r\n" +
"        $RPClat = Get-Counter \"\\\\localhost\\MSExchange Rpcclientaccess\\RPC Averaged Latency\" | Foreach { $_.CounterSamples[0].CookedValue }\r\n" +
"        $RPCOps = Get-Counter \"\\\\localhost\\MSExchange Rpcclientaccess\\RPC Operations/sec\"  | Foreach {[math]::round($_.CounterSamples[0].CookedValue, 2)}\r\n" +
"        $RPCOpsout = Get-Counter \"\\\\localhost\\MSExchange Store Interface(_total)\\RPC Requests Outstanding\" | Foreach { $_.CounterSamples[0].CookedValue }\r\n" +
"        $Val = Get-CASActiveUsers -Computer $serverName  -ErrorAction SilentlyContinue | fl * \r\n" +
"        $Val = $Val + \"Messages Delivered/sec : 0\" + \"`r`nTotal RPC Requests : \" + $RPCReq + \"`r`nRPC Averaged Latency : \" + $RPClat + \"`r`nRPC Operations/sec : \" + $RPCOps + \"`r`nRPC Requests Outstanding : \" + $RPCOpsout\r\n" +
"        $Val | out-file $LogPathName\\$FileName.UsrRpcInfo.Txt\r\n" +
"    }\r\n" +
"    catch\r\n" +
"    {\r\n" +
"        [system.exception]\r\n" +
"            $ipT = \"Error\"\r\n" +
"    }\r\n" +
"}\r\n" +
"\"Exchange Collection Completed\" | out-file $LogPathName\\ExchCol.dat\r\n" +
"[gc]::collect()\r\n";
                var command = new Command(script, isScript: true);
                // One runspace serves all runs. Snap-ins the script adds stay loaded, which is why
                // it checks Get-PSSnapin before each Add-PSSnapin.
                Runspace runspace = RunspaceFactory.CreateRunspace();
                // The runspace must be open before CreatePipeline is called in the loop.
                runspace.Open();
                uint polls = 0;
                // Holds the %windir% value before either path is extended. If the variable is
                // unset this is null, and the concatenations below then treat it as empty, giving
                // root-relative paths such as \lpaexch.
                string reportFolder = Environment.GetEnvironmentVariable("windir");
                // Copied before reportFolder is extended, so the marker lives beside the report
                // folder, not inside it.
                string uninstallMarker = reportFolder;
                uninstallMarker += "\\LP_LA\\unins.dat";
                // This folder is both where the trigger is watched and the LogPathName the script
                // writes every report into.
                reportFolder += "\\lpaexch";
                // Built from the finished reportFolder, e.g. C:\Windows\lpaexch\StartExchCol.dat.
                string triggerFile = reportFolder;
                triggerFile += "\\StartExchCol.dat";
                // Each pass does one trigger check, one exit check and a 2-second sleep. The exit
                // check comes before the sleep, so the last pass does not sleep.
                while (true)
                {
                    // Only the file's existence matters; its contents are never read.
                    if (System.IO.File.Exists(triggerFile))
                    {
                        // Waits 3 seconds after first seeing the trigger. The script still runs
                        // even if the file has vanished by then, because the decision was made by
                        // the check above.
                        System.Threading.Thread.Sleep(3000);
                        // Rechecks before deleting, since the file may have been removed during
                        // the wait.
                        if (System.IO.File.Exists(triggerFile))
                        {
                            // Deleting the trigger before the run means a trigger created while
                            // the script runs is seen on a later pass and starts another run.
                            System.IO.File.Delete(triggerFile);
                        }
                        // A new pipeline is made for each run on the shared runspace. A pipeline
                        // can only be invoked once.
                        var pipeline = runspace.CreatePipeline();
                        command.Parameters.Add(new CommandParameter("LogPathName", reportFolder));
                        pipeline.Commands.Add(command);
                        // Runs synchronously and blocks the polling loop until the script ends.
                        // The returned objects are discarded; the result is the files the script
                        // writes. Non-terminating PowerShell errors do not throw here, while
                        // terminating ones propagate to the outer catch.
                        pipeline.Invoke();
                        // Index 0 is the LogPathName entry added above. Without this removal, the
                        // next run would add a second LogPathName to the same Command.
                        command.Parameters.RemoveAt(0);
                        // Detaches the shared Command from this pipeline before disposal. The next
                        // pass adds it to a new pipeline.
                        pipeline.Commands.RemoveAt(0);
                        // Releases this run's pipeline. The runspace stays open for the next
                        // trigger.
                        pipeline.Dispose();
                        // Forces a collection after each run, alongside the script's own
                        // [gc]::collect() at its end.
                        GC.Collect();
                    }
                    // Incremented on every pass, whether or not a trigger was seen.
                    polls++;
                    // The loop stops when the marker exists or on the 1001st pass. That is 1000
                    // sleeps of 2 s, about 2000 s (roughly 33 minutes), plus any 3-second trigger
                    // waits and script run time.
                    if (System.IO.File.Exists(uninstallMarker) || polls > 1000)
                    {
                        break;
                    }
                    // A 2-second poll interval, so a trigger is noticed at most about 2 seconds
                    // after it appears, unless a run is in progress.
                    System.Threading.Thread.Sleep(2000);
                }
                // Reached only through the break. When an exception leaves the loop, control goes
                // straight to the catch and skips this.
                runspace.Close();
                // Removes a trigger that appeared on the final pass without being served, so a
                // stale trigger does not remain after the loop ends.
                if (System.IO.File.Exists(triggerFile))
                {
                    System.IO.File.Delete(triggerFile);
                }
            }
            catch (Exception ex)
            {
                // ex.ToString() includes the exception type, message and stack trace. Main returns
                // after the box is dismissed, so the process ends with no further polling.
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
