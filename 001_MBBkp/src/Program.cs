/*
 * Runs an embedded PowerShell script that collects Exchange health reports each time a trigger
 * file appears in a folder under the Windows directory. A single runspace is opened once and
 * reused, and a fresh pipeline is built for each run. The script writes its text reports into that
 * folder. Polling stops when an uninstall marker file appears or after a fixed number of
 * iterations, and the runspace is closed afterwards.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;

namespace MBBkp
{
	class Program
	{
		/// <summary>
		/// Everything runs on the main thread, and any exception ends the whole program.
		/// </summary>
		static void Main(string[] args)
		{
			// An exception from any step, including a script that fails to bind or run, skips the
			// rest of the loop and the runspace close, and ends in the message box below.
			try
			{
				// In this verbatim string each doubled quote becomes one quote in the script text.
				// The script loads the management snap-ins only if they are absent and picks the
				// server whose FQDN matches this host. Each report file is written only when it
				// does not already exist, so old results stay in place until something deletes
				// them. ExchCol.dat is rewritten on every run as the completion signal. Sizes are
				// computed as file length divided by 1024KB for MB, and disk bytes divided by
				// 1073741824 and rounded to two places for GB; for example, 5368709120 bytes gives
				// 5.
				string ExchMon = @"PARAM
(
	[PARAMETER(Mandatory=$TRUE)]
	$LogPathName
)
   
if(!(Get-PSSnapin | Where-Object { $_.name -eq ""Microsoft.Exchange.Management.Powershell.Admin""})) {
    Add-PSSnapin ""Microsoft.Exchange.Management.Powershell.Admin""
    }

if(!(Get-PSSnapin | Where-Object { $_.name -eq ""Microsoft.Exchange.Management.Powershell.E2010""})) {
    Add-PSSnapin ""Microsoft.Exchange.Management.Powershell.E2010""
    }


$ExchangeVer = """"
if((Get-PSSnapin | Where-Object { $_.name -eq ""Microsoft.Exchange.Management.Powershell.Admin""})) {
    $ExchangeVer = ""Exchange2007""
    }
$cpuS = @(Get-WmiObject -ComputerName localhost Win32_Processor)[0]
$FileName = $cpuS.SystemName
$ExchServerName = $cpuS.SystemName

function checkExchangeDatabaseBackups($strServer){
	
	# These can be set to $True if you use them
	
	$CheckIncs = $false
	$CheckDiffs = $false
	
	$DatabaseBackupInfo = @()

    $FileExists = (Test-Path $LogPathName\$FileName.DBBkp.Txt)
    if(!$FileExists) {
	$Svrs = Get-MailboxDatabase -Server $strServer -Status
	
	foreach($svr in $Svrs){
	
		if($svr.LastFullbackup -eq $null -and $svr.LastIncrementalBackup -eq $null -and $svr.LastDifferentialBackup -eq $null -and $svr.Mounted -eq $true){
			$DatabaseBackupInfo += ""Exchange Server Mailbox Database: $SVR has NEVER been backed up""
		}else{
		
			if($svr.LastFullBackup -ne $null){
				$elapsedTime = New-TimeSpan $($svr.LastFullBackup) $(Get-Date)
			
				if($elapsedTime.days -gt 0){
					$DatabaseBackupInfo += ""Exchange Server Mailbox Database: $SVR was last backed up $($elapsedTime.days) days ago""
				}
			}
			if($svr.LastIncrementalBackup -ne $null){
				
				if($CheckIncs -eq $true){
					$elapsedTime = New-TimeSpan $($svr.LastIncrementalBackup) $(Get-Date)
			
					if($elapsedTime.days -gt 0){
						$DatabaseBackupInfo += ""Exchange Server Mailbox Database: $SVR last Incremental backup was $($elapsedTime.days) days ago""
					}
				}
			}else{
				$DatabaseBackupInfo += ""Exchange Server Mailbox Database: $SVR No Incremental backup information found""
			}
			if($svr.LastDifferentialBackup -ne $null){
				
				if($CheckDiffs -eq $true){
					$elapsedTime = New-TimeSpan $($svr.LastDifferentialBackup) $(Get-Date)
			
					if($elapsedTime.days -gt 0){
						$DatabaseBackupInfo += ""Exchange Server Mailbox Database: $SVR last Differential backup was $($elapsedTime.days) days ago""
					}
				}
			}else{
				$DatabaseBackupInfo += ""Exchange Server Mailbox Database: $SVR No Differential backup information found""
			}
		}
	}

        $DatabaseBackupInfo | out-File $LogPathName\$FileName.DBBkp.Txt
    }
}

$sname = [System.Net.Dns]::GetHostByName(($env:computerName))
$sFQDN = $sname.HostName
$ExchServers = get-exchangeserver
$eserver = """"
foreach($srv in $ExchServers)
{
    if($srv.Fqdn -eq $sFQDN)
    {
        $eserver = $srv.name
        break
    }
}
checkExchangeDatabaseBackups $eserver

$MDB = Get-MailboxDatabase  -Status | where { $_.ServerName -eq ""$eserver"" } 
$DBName = """"
$Msg = ""Server Name : "" + $FileName 

foreach($MxDB in $MDB)
{
    $DBGUID = $MxDB.Guid
    if($MxDB.Mounted -eq $False)
    {
        $Msg = $Msg + ""`r`nMailbox Database Name : "" + $MxDB.Name
        $dbSize = Get-ChildItem $MxDB.EdbFilePath
        $DBArr = ($MxDB.EdbFilePath -split ':')
        $DBDrive = $DBArr[0] + "":""
        $fixedDisks = Get-WmiObject -ComputerName localhost -Class Win32_LogicalDisk -Filter ""DeviceID = '$DBDrive'""
        [float]$sizeDisk = $fixedDisks.size
        $szGB = [Math]::Round($sizeDisk / 1073741824, 2)
        $Size = $dbSize.Length/1024KB
        $ss = $Size.ToString()
        $Msg = $Msg + ""`r`nDatabase State : Dismounted"" + ""`r`nEDB File Path : "" + $MxDB.EdbFilePath
        $Msg = $Msg + ""`r`nDB Size : "" + $ss + "" (MB)""
        $Msg = $Msg + ""`r`nDisk Size : "" + $szGB + "" (GB)""
        $Msg = $Msg + ""`r`nTotal Mailboxes : <Failed to get mailboxes>`r`n""
    }

    if($MxDB.Mounted)
    {
        $DB = Get-MailboxDatabase -identity $MxDB.name
        if($DB -ne $null)
        {
            $dbName = $DB.name
            $CountMbs = (get-mailbox -database $dbName).count
            $Msg = $Msg + ""`r`nMailbox Database Name : "" + $MxDB.Name
            $dbSize = Get-ChildItem $MxDB.EdbFilePath
            $DBArr = ($MxDB.EdbFilePath -split ':')
            $DBDrive = $DBArr[0] + "":""
            $fixedDisks = Get-WmiObject -ComputerName localhost -Class Win32_LogicalDisk -Filter ""DeviceID = '$DBDrive'""
            [float]$sizeDisk = $fixedDisks.size
            $szGB = [Math]::Round($sizeDisk / 1073741824, 2)
            $Size = $dbSize.Length/1024KB
            $ss = $Size.ToString()
            $Msg = $Msg + ""`r`nDatabase State : Mounted"" + ""`r`nEDB File Path : "" + $MxDB.EdbFilePath
            $Msg = $Msg + ""`r`nDB Size : "" + $ss + "" (MB)""
            $Msg = $Msg + ""`r`nDisk Size : "" + $szGB + "" (GB)""
            $Msg = $Msg + ""`r`nTotal Mailboxes : "" + $CountMbs  + ""`r`n""
        }
    }
}

$FileExists = (Test-Path $LogPathName\Exchange.mbdb.txt)
if(!$FileExists)
{
    $Msg | out-file $LogPathName\Exchange.mbdb.txt
}

$Msg = """"
$PFD = Get-PublicFolderDatabase -Status | where { $_.ServerName -eq ""$eserver"" } 
$Msg = ""Server Name : "" + $FileName 
foreach($PDB in $PFD)
{
    $DBGUID = $PDB.Guid
    if($PDB.Mounted -eq $False)
    {
        $Msg = $Msg + ""`r`nMailbox Database Name : "" + $PDB.Name
        $dbSize = Get-ChildItem $PDB.EdbFilePath
        $DBArr = ($PDB.EdbFilePath -split ':')
        $DBDrive = $DBArr[0] + "":""
        $fixedDisks = Get-WmiObject -ComputerName localhost -Class Win32_LogicalDisk -Filter ""DeviceID = '$DBDrive'""
        [float]$sizeDisk = $fixedDisks.size
        $szGB = [Math]::Round($sizeDisk / 1073741824, 2)
        $Size = $dbSize.Length/1024KB
        $ss = $Size.ToString()
        $Msg = $Msg + ""`r`nDatabase State : Dismounted"" + ""`r`nEDB File Path : "" + $PDB.EdbFilePath
        $Msg = $Msg + ""`r`nDB Size : "" + $ss + "" (MB)""
        $Msg = $Msg + ""`r`nDisk Size : "" + $szGB + "" (GB)`r`n""
    }

    if($PDB.Mounted)
    {
        $Msg = $Msg + ""`r`nMailbox Database Name : "" + $PDB.Name
        $dbSize = Get-ChildItem $PDB.EdbFilePath
        $DBArr = ($PDB.EdbFilePath -split ':')
        $DBDrive = $DBArr[0] + "":""
        $fixedDisks = Get-WmiObject -ComputerName localhost -Class Win32_LogicalDisk -Filter ""DeviceID = '$DBDrive'""
        [float]$sizeDisk = $fixedDisks.size
        $szGB = [Math]::Round($sizeDisk / 1073741824, 2)
        $Size = $dbSize.Length/1024KB
        $ss = $Size.ToString()
        $Msg = $Msg + ""`r`nDatabase State : Mounted"" + ""`r`nEDB File Path : "" + $PDB.EdbFilePath
        $Msg = $Msg + ""`r`nDB Size : "" + $ss + "" (MB)""
        $Msg = $Msg + ""`r`nDisk Size : "" + $szGB + "" (GB)`r`n""
    }
}

$FileExists = (Test-Path $LogPathName\Exchange.pfdb.txt)
if(!$FileExists)
{
    $Msg | out-file $LogPathName\Exchange.pfdb.txt
}

$FileExists = (Test-Path $LogPathName\$FileName.Rep.Txt)
if(!$FileExists)
{
    $replication_checks = Test-ReplicationHealth
    if($replication_checks -ne $null)
    {
        New-Item $LogPathName\$FileName.Rep.Txt -type file
        foreach($rep in $replication_checks)
        {
            $Val = ""Exchange Server : "" + $rep.Server + ""`r`nTest Name : "" + $rep.check + ""`r`nDescription : "" + $rep.CheckDescription + ""`r`nResult : "" + $rep.Result  + ""`r`nError : "" + $rep.Error + ""`r`n""
            $Val | out-file $LogPathName\$FileName.Rep.Txt -append
        }
    }
}

$FileExists = (Test-Path $LogPathName\$FileName.ExchInfo.Txt)
if(!$FileExists)
{
    $info = Get-ExchangeServer -identity $ExchServerName
    $val = ""Server Name : "" + $info.Name + ""`r`nServer Version : "" + $info.AdminDisplayVersion + ""`r`nServer Roles : "" + $info.ServerRole + ""`r`nData Path : "" + $info.DataPath + ""`r`nFQDN : "" + $info.Fqdn + ""`r`nDomain Name : "" + $info.Domain
    $val | out-file $LogPathName\$FileName.ExchInfo.Txt
}

$FileExists = (Test-Path $LogPathName\$FileName.Mapi.Txt)
if(!$FileExists)
{
    $Mapi_checks = Test-MAPIConnectivity
    if($Mapi_checks -ne $null)
    {
        New-Item $LogPathName\$FileName.Mapi.Txt -type file
        foreach($mapi in $Mapi_checks)
        {
            $Val = ""Exchange Server : "" + $mapi.Server + ""`r`nDatabase : "" + $mapi.Database + ""`r`nResult : "" + $mapi.Result + ""`r`nLatency : "" + $mapi.Latency  + ""`r`nError : "" + $mapi.Error  + ""`r`n""
            $Val | out-file $LogPathName\$FileName.Mapi.Txt -append
        }
    }
}

$FileExists = (Test-Path $LogPathName\$FileName.queues.txt)
if(!$FileExists)
{
    $SubQueues = Get-Queue -Server localhost | Where { $_.DeliveryType -like ""*Submission""}
    $Msg = ""Server Name : "" + $FileName
    if($SubQueues -ne $null)
    {
        if($SubQueues.Count -lt 2)
        {
           $Msg = $Msg + ""`r`nSubmission Queue Length : "" + $SubQueues.MessageCount.ToString()
        }
        if($SubQueues.Count -gt 1)
        {
           $total = 0
           foreach($mm in $SubQueues)
           {
             $total = $total + $mm.MessageCount
           }
           $Msg = $Msg + ""`r`nSubmission Queue Length : "" + $total.ToString()
        }
    }
    else
    {
        $Msg = $Msg + ""`r`nSubmission Queue Length : 0""
    }

    $NSMTPQueues = Get-Queue -Server localhost | Where { $_.DeliveryType -eq ""MapiDelivery""}
    if($NSMTPQueues -ne $null)
    {
           if($NSMTPQueues.Count -lt 2)
           {
                $Msg = $Msg + ""`r`nTotal Mapi Delivery Queue Length : "" + $NSMTPQueues.MessageCount.ToString()
           }
           if($NSMTPQueues.Count -gt 1)
           {
              
               $t1 = 0
               foreach($mm in $NSMTPQueues)
               {
                 $t1 = $t1 + $mm.MessageCount
               }
               $Msg = $Msg + ""`r`nTotal Mapi Delivery Queue Length : "" + $t1.ToString()
           }
    }
    else
    {
            $Msg = $Msg + ""`r`nTotal Mapi Delivery Queue Length : 0""
    }

       
    $UrQueues = Get-Queue -Server localhost | Where { $_.DeliveryType -eq ""Unreachable""}
    if($UrQueues -ne $null)
    {
           if($UrQueues.Count -lt 2)
           {
                $Msg = $Msg + ""`r`nTotal Unreachable Delivery Queue Length : "" + $UrQueues.MessageCount.ToString()
           }
           if($UrQueues.Count -gt 1)
           {
               $t2 = 0
               foreach($mm in $UrQueues)
               {
                 $t2 = $t2 + $mm.MessageCount
               }
               $Msg = $Msg + ""`r`nTotal Unreachable Delivery Queue Length : "" + $t2.ToString()
           }
    }
    else
    {
           $Msg = $Msg + ""`r`nTotal Unreachable Delivery Queue Length : 0""
    }

    $Msg | out-File $LogPathName\$FileName.queues.txt
}
""Exchange Collection Completed"" | out-file $LogPathName\ExchCol.dat
[gc]::collect()
";

				// The true argument makes the string run as script text rather than a command
				// name, so its PARAM block takes the LogPathName parameter supplied before each
				// run.
				Command cmd = new Command(ExchMon, true);

				// The runspace is created once and shared by every pipeline built in the loop, so
				// snap-ins loaded by one run remain loaded for the next.
				Runspace run = RunspaceFactory.CreateRunspace();
				
				run.Open();
				
				// The iteration counter caps the wait. The loop breaks once i reaches 1001, after
				// 1000 two-second sleeps, so it gives up after at least 2000 seconds, about 33
				// minutes. Each trigger adds 3 seconds plus the script's run time.
				int i = 0;
				// windir is the base for both the report folder and the uninstall marker.
				string reportFolder = Environment.GetEnvironmentVariable("windir");
				string uninstallMarker = reportFolder;
				uninstallMarker = uninstallMarker + @"\LP_LA\unins.dat";
				
				// The report folder is passed to the script as LogPathName, so the trigger file
				// and the reports share this directory.
				reportFolder = reportFolder + @"\lpaexch";
				string triggerFile = reportFolder;
				triggerFile = triggerFile + @"\" + "StartExchCol.dat";
				
				while(true)
				{
					// The existence check is the only signal that starts a collection. No file
					// contents are read.
					if(File.Exists(triggerFile))
					{
						// After the 3-second wait the file is checked again. Collection still runs
						// even if the file disappeared during the wait, because only the delete
						// depends on the second check.
						Thread.Sleep(3000);
						if(File.Exists(triggerFile))
						{
							// Removing the trigger before running means a trigger created during
							// the run starts one more collection on a later pass.
							File.Delete(triggerFile);
						}
						
						// A new pipeline is needed for each run because a pipeline can be invoked
						// only once.
						Pipeline pipeline = run.CreatePipeline();
						
						// The Command object is shared across runs, so the parameter is added here
						// and removed right after the run.
						cmd.Parameters.Add(new CommandParameter("LogPathName", reportFolder));

						pipeline.Commands.Add(cmd);
						
						// Invoke is synchronous. Its output is discarded, and the results exist
						// only in the files the script writes.
						pipeline.Invoke();
						
						// Without this removal the next run would add LogPathName to the same
						// command a second time.
						cmd.Parameters.RemoveAt(0);     
							
						// Detaches the shared command from this pipeline before it is disposed.
						pipeline.Commands.RemoveAt(0);
						
						pipeline.Dispose();
						
						GC.Collect();

					}
					// The counter counts every pass, with or without a trigger, so the limit is
					// measured in time rather than in collections.
					++i;
					// The uninstall marker lives in a different folder from the trigger file and
					// is checked on every pass, including right after a collection.
					if (File.Exists(uninstallMarker) || i > 1000)
					{
						break;
					}
					// The sleep runs only when the loop continues, so a break happens without a
					// final wait.
					Thread.Sleep(2000);
				}
				
				// Closing the runspace is reached only when the loop exits normally.
				run.Close();

				// Clears a trigger left behind at exit so that it does not sit in the folder
				// unhandled.
				if(File.Exists(triggerFile))
				{
					File.Delete(triggerFile);
				}

			}
			catch(Exception ex)
			{
				// Shows the full exception text, including the stack trace, in a message box. Main
				// then returns.
				MessageBox.Show(ex.ToString());
			}
		}
	}
}
