# A plain stand-in for the Exchange 2010 management snap-in and the Exchange server on this machine.
# What only Exchange knows comes from the JSON state file named by EXCHANGE_STATE; the server is
# this computer ($env:COMPUTERNAME, its FQDN resolved by DNS), and each drive letter of the state's
# Drives is a PowerShell drive on a real folder (relative to the state file), so EDB files are real.

function Get-ExchangeState {
    Get-Content -Raw $env:EXCHANGE_STATE | ConvertFrom-Json
}

# A database reads as its name in text, as Exchange's objects do.
function New-ExchangeObject($Properties, [string]$Name) {
    $object = [pscustomobject]$Properties
    if ($Name) {
        $object | Add-Member ScriptMethod ToString { $this.Name } -Force
    }
    $object
}

function Get-ExchangeDatabase($Databases, [string]$Identity, [string]$Server, [switch]$Status) {
    foreach ($db in $Databases) {
        if (($Identity -and $db.Name -ne $Identity) -or ($Server -and $Server -ne $env:COMPUTERNAME)) {
            continue
        }
        New-ExchangeObject ([ordered]@{
            Name = $db.Name; ServerName = $env:COMPUTERNAME; EdbFilePath = $db.EdbFilePath
            # Exchange fills the state and backup times only when -Status is given.
            Mounted = if ($Status) { $db.Mounted } else { $null }
            LastFullBackup = if ($Status) { $db.LastFullBackup } else { $null }
            LastIncrementalBackup = if ($Status) { $db.LastIncrementalBackup } else { $null }
            LastDifferentialBackup = if ($Status) { $db.LastDifferentialBackup } else { $null }
        }) $db.Name
    }
}

function Get-ExchangeServer {
    param([Parameter(Position = 0)][string]$Identity)
    if ($Identity -and $Identity -ne $env:COMPUTERNAME) {
        Write-Error "The operation couldn't be performed because object '$Identity' couldn't be found."
        return
    }
    $server = (Get-ExchangeState).Server
    New-ExchangeObject ([ordered]@{
        Name = $env:COMPUTERNAME; Fqdn = [System.Net.Dns]::GetHostByName($env:COMPUTERNAME).HostName
        AdminDisplayVersion = $server.AdminDisplayVersion; ServerRole = $server.ServerRole
        DataPath = $server.DataPath; Domain = $server.Domain
    })
}

function Get-MailboxDatabase {
    param([Parameter(Position = 0)][string]$Identity, [string]$Server, [switch]$Status)
    Get-ExchangeDatabase (Get-ExchangeState).MailboxDatabases $Identity $Server -Status:$Status
}

function Get-PublicFolderDatabase {
    param([Parameter(Position = 0)][string]$Identity, [string]$Server, [switch]$Status)
    Get-ExchangeDatabase (Get-ExchangeState).PublicFolderDatabases $Identity $Server -Status:$Status
}

function Get-Mailbox {
    param([string]$Database)
    foreach ($db in (Get-ExchangeState).MailboxDatabases) {
        if (-not $Database -or $db.Name -eq $Database) {
            foreach ($mailbox in $db.Mailboxes) {
                New-ExchangeObject ([ordered]@{ Name = $mailbox; Database = $db.Name })
            }
        }
    }
}

function Test-ReplicationHealth {
    foreach ($check in (Get-ExchangeState).ReplicationChecks) {
        New-ExchangeObject ([ordered]@{
            Server = $env:COMPUTERNAME; Check = $check.Check; CheckDescription = $check.CheckDescription
            Result = $check.Result; Error = $check.Error
        })
    }
}

function Test-MAPIConnectivity {
    foreach ($check in (Get-ExchangeState).MapiChecks) {
        New-ExchangeObject ([ordered]@{
            Server = $env:COMPUTERNAME; Database = $check.Database; Result = $check.Result
            Latency = $check.Latency; Error = $check.Error
        })
    }
}

function Get-Queue {
    param([string]$Server)
    foreach ($queue in (Get-ExchangeState).Queues) {
        New-ExchangeObject ([ordered]@{
            DeliveryType = $queue.DeliveryType; MessageCount = [int]$queue.MessageCount
        })
    }
}

$stateFolder = Split-Path -Parent $env:EXCHANGE_STATE
foreach ($drive in (Get-ExchangeState).Drives.PSObject.Properties) {
    New-PSDrive -Name $drive.Name -PSProvider FileSystem -Root (Join-Path $stateFolder $drive.Value) -Scope Global | Out-Null
}

Export-ModuleMember -Function Get-ExchangeServer, Get-MailboxDatabase, Get-PublicFolderDatabase, Get-Mailbox,
    Test-ReplicationHealth, Test-MAPIConnectivity, Get-Queue
