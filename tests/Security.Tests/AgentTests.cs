/*
 * Runs the two MBBkp builds under mono against a fresh temporary windir for each test and checks
 * the report files they write under windir/lpaexch. Start comes first: it writes state.json from
 * the State template and builds the process environment. RunOnce then writes the trigger and
 * unins.dat and runs the program to completion. The constructor's 3 MB .edb files and the
 * template's values give the numbers the asserts expect, and Dispose removes the whole folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Starts each MBBkp.exe with windir set to a folder of its own, a state file for the Exchange
    /// stand-in, the trigger and unins.dat in place (one pass, then the program ends), and reads the reports.
    /// </summary>
    public class AgentTests : IDisposable
    {
        /// <summary>
        /// Single quotes keep the JSON readable inside a verbatim string; Start turns them into
        /// double quotes and fills in the MOUNTED and QUEUES placeholders. Ann and Bob give "Total
        /// Mailboxes : 2", and the counter value 41.4567 is expected back rounded as 41.46.
        /// </summary>
        private const string State = @"{
  'Drives': { 'E': 'E' },
  'Server': { 'AdminDisplayVersion': 'Version 14.3 (Build 123.4)', 'ServerRole': 'Mailbox, HubTransport', 'DataPath': 'C:\\V14\\Mailbox', 'Domain': 'contoso.local' },
  'MailboxDatabases': [ { 'Name': 'DB01', 'Mounted': MOUNTED, 'EdbFilePath': 'E:\\DB01.edb', 'Mailboxes': [ 'Ann', 'Bob' ] } ],
  'PublicFolderDatabases': [ { 'Name': 'PF01', 'Mounted': true, 'EdbFilePath': 'E:\\PF01.edb' } ],
  'ReplicationChecks': [ { 'Check': 'ClusterService', 'CheckDescription': 'Checks the cluster service.', 'Result': 'Passed', 'Error': '' } ],
  'MapiChecks': [ { 'Database': 'DB01', 'Result': 'Success', 'Latency': '00:00:00.0156250', 'Error': '' } ],
  'Queues': [ QUEUES ],
  'Counters': { '\\MSExchange Rpcclientaccess\\User Count': 12, '\\MSExchange OWA\\Current Unique Users': 3,
    '\\MSExchange Rpcclientaccess\\RPC Requests': 5, '\\MSExchange Rpcclientaccess\\RPC Averaged Latency': 9,
    '\\MSExchange Rpcclientaccess\\RPC Operations/sec': 41.4567, '\\MSExchange Store Interface(_total)\\RPC Requests Outstanding': 0 }
}";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and never
        /// sees another's reports; "N" formats the Guid as 32 hex digits without hyphens.
        /// </summary>
        private readonly string windir = Path.Combine(Path.GetTempPath(), "mbbkp-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Passed to the programs as COMPUTERNAME, so the report names built from it, such as host
        /// + ".Rep.Txt", can be predicted.
        /// </summary>
        private readonly string host = Environment.MachineName;

        private string Reports => Path.Combine(windir, "lpaexch");

        /// <summary>
        /// Its presence starts one collection pass, and the tests expect the pass to remove it.
        /// </summary>
        private string Trigger => Path.Combine(Reports, "StartExchCol.dat");

        /// <summary>
        /// Writing this file makes a polling program end, as UninstallMarkerStopsThePolling shows.
        /// </summary>
        private string Uninstall => Path.Combine(windir, "LP_LA", "unins.dat");

        public AgentTests()
        {
            Directory.CreateDirectory(Reports);
            Directory.CreateDirectory(Path.GetDirectoryName(Uninstall));
            Directory.CreateDirectory(Path.Combine(windir, "E"));
            foreach (string edb in new[] { "DB01.edb", "PF01.edb" })
            {
                using (var file = File.Create(Path.Combine(windir, "E", edb)))
                {
                    // 3 * 1024 * 1024 = 3,145,728 bytes, which the reports must show as "DB Size :
                    // 3 (MB)".
                    file.SetLength(3 * 1024 * 1024);
                }
            }
        }

        public void Dispose()
        {
            // Recursive, so the reports, state.json and the .edb files all go with the folder.
            Directory.Delete(windir, true);
        }

        /// <summary>
        /// The default queue text is one Submission queue with 2 messages, which gives "Submission
        /// Queue Length : 2".
        /// </summary>
        private ProcessStartInfo Start(string program, bool mounted = true, string queues = "{ 'DeliveryType': 'Submission', 'MessageCount': 2 }")
        {
            string state = Path.Combine(windir, "state.json");
            // The placeholders are replaced before the quotes, so the single quotes inside the
            // queues text become double quotes as well; for example, mounted: false gives
            // "Mounted": false.
            File.WriteAllText(state, State.Replace("MOUNTED", mounted ? "true" : "false").Replace("QUEUES", queues).Replace('\'', '"'));
            // The arguments stay empty, so Arguments holds only the quoted exe path, which
            // AFailureEndsInAMessageBox takes back out.
            ProcessStartInfo start = Processes.Mono(Processes.Program(program, "MBBkp.exe"), "");
            start.EnvironmentVariables["windir"] = windir;
            start.EnvironmentVariables["COMPUTERNAME"] = host;
            // A server with two processors: Win32_Processor answers one object for each.
            start.EnvironmentVariables["NUMBER_OF_PROCESSORS"] = "2";
            // Points PowerShell's module search path at stubs/Modules under the solution root.
            start.EnvironmentVariables["PSModulePath"] = Path.Combine(Processes.Root, "stubs", "Modules");
            start.EnvironmentVariables["EXCHANGE_STATE"] = state;
            return start;
        }

        /// <summary>
        /// Both files must exist before the process starts. Without unins.dat the program keeps
        /// polling, as UninstallMarkerStopsThePolling shows, and Processes.Run would wait out its
        /// 120-second limit.
        /// </summary>
        private string RunOnce(ProcessStartInfo start)
        {
            File.WriteAllText(Trigger, "");
            File.WriteAllText(Uninstall, "");
            return Processes.Run(start);
        }

        private string Report(string name)
        {
            return File.ReadAllText(Path.Combine(Reports, name));
        }

        [Theory]
        [InlineData("001_MBBkp")]
        [InlineData("003_MBBkp")]
        public void TriggerRunWritesEveryReport(string program)
        {
            string output = RunOnce(Start(program));

            // The program's printout is the failure message, so a pass that left the trigger in
            // place shows why.
            Assert.False(File.Exists(Trigger), output);
            Assert.Equal("Exchange Collection Completed", Report("ExchCol.dat").Trim());
            string mailboxes = Report("Exchange.mbdb.txt");
            Assert.Contains("Server Name : " + host + "\r\nMailbox Database Name : DB01\r\nDatabase State : Mounted\r\nEDB File Path : E:\\DB01.edb\r\nDB Size : 3 (MB)", mailboxes);
            // Any disk size starting with a digit from 1 to 9 is accepted; the mailbox count of 2
            // comes from the state's two names.
            Assert.Matches(@"Disk Size : [1-9][\d.]* \(GB\)\r\nTotal Mailboxes : 2\r\n", mailboxes);
            Assert.Contains("Mailbox Database Name : PF01\r\nDatabase State : Mounted\r\nEDB File Path : E:\\PF01.edb\r\nDB Size : 3 (MB)", Report("Exchange.pfdb.txt"));
            Assert.Contains("Exchange Server : " + host + "\r\nTest Name : ClusterService\r\nDescription : Checks the cluster service.\r\nResult : Passed", Report(host + ".Rep.Txt"));
            Assert.Contains("Server Name : " + host + "\r\nServer Version : Version 14.3 (Build 123.4)\r\nServer Roles : Mailbox, HubTransport\r\nData Path : C:\\V14\\Mailbox\r\nFQDN : ", Report(host + ".ExchInfo.Txt"));
            Assert.Contains("Database : DB01\r\nResult : Success\r\nLatency : 00:00:00.0156250", Report(host + ".Mapi.Txt"));
            Assert.Contains("Submission Queue Length : 2\r\nTotal Mapi Delivery Queue Length : 0\r\nTotal Unreachable Delivery Queue Length : 0", Report(host + ".queues.txt"));
            Assert.Contains("Exchange Server Mailbox Database: DB01 has NEVER been backed up", Report(host + ".DBBkp.Txt"));
            // Only 003_MBBkp writes the user and RPC counters report.
            Assert.Equal(program == "003_MBBkp", File.Exists(Path.Combine(Reports, host + ".UsrRpcInfo.Txt")));
        }

        [Fact]
        public void ReportsOfADismountedDatabaseSeveralQueuesAndAnExistingFile()
        {
            File.WriteAllText(Path.Combine(Reports, host + ".Rep.Txt"), "earlier");
            // Sums by delivery type: Submission 2 + 3 = 5, MapiDelivery 4 + 5 = 9 and Unreachable
            // 1, while the SmtpRelay 7 appears in none of the three lines checked.
            string queues = "{ 'DeliveryType': 'Submission', 'MessageCount': 2 }, { 'DeliveryType': 'Submission', 'MessageCount': 3 },"
                + "{ 'DeliveryType': 'MapiDelivery', 'MessageCount': 4 }, { 'DeliveryType': 'MapiDelivery', 'MessageCount': 5 },"
                + "{ 'DeliveryType': 'Unreachable', 'MessageCount': 1 }, { 'DeliveryType': 'SmtpRelay', 'MessageCount': 7 }";

            RunOnce(Start("001_MBBkp", mounted: false, queues: queues));

            Assert.Contains("Mailbox Database Name : DB01\r\nDatabase State : Dismounted\r\nEDB File Path : E:\\DB01.edb\r\nDB Size : 3 (MB)", Report("Exchange.mbdb.txt"));
            // With MOUNTED set to false, the mailbox count is reported as a failure instead of a
            // number.
            Assert.Contains("Total Mailboxes : <Failed to get mailboxes>", Report("Exchange.mbdb.txt"));
            Assert.Contains("Submission Queue Length : 5\r\nTotal Mapi Delivery Queue Length : 9\r\nTotal Unreachable Delivery Queue Length : 1", Report(host + ".queues.txt"));
            Assert.Equal("earlier", Report(host + ".Rep.Txt"));
            Assert.Contains("DB01 No Differential backup information found", Report(host + ".DBBkp.Txt"));
        }

        [Fact]
        public void CountersReportOf003()
        {
            RunOnce(Start("003_MBBkp"));

            string report = Report(host + ".UsrRpcInfo.Txt");
            Assert.Matches(@"Server +: " + host, report);
            Assert.Matches(@"RPC Client Access : 12", report);
            Assert.Matches(@"Outlook Web App +: 3", report);
            // The \s* and \s+ allow any padding around the values; 41.4567 must appear as 41.46.
            Assert.Matches(@"Total RPC Requests : \s*5\s+RPC Averaged Latency : \s*9\s+RPC Operations/sec : \s*41.46\s+RPC Requests Outstanding : \s*0", report);
        }

        [Theory]
        [InlineData("001_MBBkp")]
        [InlineData("003_MBBkp")]
        public void UninstallMarkerStopsThePolling(string program)
        {
            // No trigger is written here, so the program only polls and no pass runs.
            using (Process process = Process.Start(Start(program)))
            {
                // After 3 seconds the program must still be running.
                Assert.False(process.WaitForExit(3000));
                File.WriteAllText(Uninstall, "");
                // Once the marker exists, the program must end within 10 seconds.
                Assert.True(process.WaitForExit(10000));
            }
            // No completion file may exist, because no pass ran.
            Assert.False(File.Exists(Path.Combine(Reports, "ExchCol.dat")));
        }

        [Theory]
        [InlineData("001_MBBkp")]
        [InlineData("003_MBBkp")]
        public void AFailureEndsInAMessageBox(string program)
        {
            // Without pwsh on PATH the pipeline can't run; the box's OK button shows as a window under Xvfb.
            ProcessStartInfo start = Start(program);
            // Inside bash -c, $0 is the quoted exe path taken as the first word of Start's
            // arguments, and $! is the background mono's process id. The loop checks up to 60
            // times, 0.5 s apart (30 s in all), for an "OK" window, then prints "shown" and kills
            // mono, or kills it when time runs out.
            start.Arguments = "-a bash -c 'mono \"$0\" & for i in $(seq 60); do sleep 0.5; "
                + "if xwininfo -root -tree | grep -q \"\\\"OK\\\"\"; then echo shown; kill $!; exit; fi; done; kill $!' " + start.Arguments.Split(' ')[0];
            // The -a option makes xvfb-run pick a free display number, so the message box has an X
            // server to open on.
            start.FileName = "xvfb-run";
            start.EnvironmentVariables["PATH"] = "/usr/bin:/bin";
            // Only the trigger is written: the script kills mono once the box shows, so no
            // unins.dat is needed to end the run.
            File.WriteAllText(Trigger, "");

            string output = Processes.Run(start);

            Assert.Contains("shown", output);
            Assert.False(File.Exists(Trigger));
            Assert.False(File.Exists(Path.Combine(Reports, "ExchCol.dat")));
        }
    }
}
