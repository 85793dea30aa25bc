# A plain stand-in for the Windows PowerShell built-ins that the MBBkp scripts call and that pwsh on
# Linux lacks. Snap-ins are the modules of that name on PSModulePath; the WMI classes answer for this
# machine; counter values are Exchange's own and come from the state file named by EXCHANGE_STATE.

$script:Snapins = @()

function Get-PSSnapin {
    $script:Snapins
}

function Add-PSSnapin {
    param([Parameter(Mandatory = $true, Position = 0)][string]$Name)
    if (-not (Get-Module -ListAvailable -Name $Name)) {
        Write-Error "The Windows PowerShell snap-in '$Name' is not installed on this computer."
        return
    }
    Import-Module $Name -Global
    $script:Snapins += [pscustomobject]@{ Name = $Name }
}

function Get-WmiObject {
    param([Parameter(Position = 0)][string]$Class, [string]$ComputerName, [string]$Filter)
    switch ($Class) {
        # One object a processor, as many as Windows' NUMBER_OF_PROCESSORS says (one when it is unset).
        'Win32_Processor' { 1..[Math]::Max(1, [int]$env:NUMBER_OF_PROCESSORS) | ForEach-Object { [pscustomobject]@{ SystemName = $env:COMPUTERNAME } } }
        'Win32_OperatingSystem' { [pscustomobject]@{ CSName = $env:COMPUTERNAME } }
        'Win32_LogicalDisk' {
            if ($Filter -match "DeviceID = '(\w):'") {
                $drive = Get-PSDrive -Name $Matches[1] -PSProvider FileSystem -ErrorAction SilentlyContinue
                if ($drive) {
                    [pscustomobject]@{ DeviceID = $drive.Name + ':'; Size = [System.IO.DriveInfo]::new($drive.Root).TotalSize }
                }
            }
        }
        default { Write-Error "Invalid class '$Class'" }
    }
}

function Get-Counter {
    param([Parameter(Mandatory = $true, Position = 0)][string]$Counter)
    $path = $Counter -replace '^\\\\[^\\]+', ''
    $value = (Get-Content -Raw $env:EXCHANGE_STATE | ConvertFrom-Json).Counters.$path
    if ($null -eq $value) {
        Write-Error "The specified object was not found on the computer: $Counter"
        return
    }
    [pscustomobject]@{ CounterSamples = @([pscustomobject]@{ Path = $Counter; CookedValue = $value }) }
}
