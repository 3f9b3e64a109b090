/*
 * Runs Setupmaker against a database of four XPs and checks the files it writes. With no argument,
 * each virtual XP gets a vxpconfiguration.json, and each PC gets a WinController settings file;
 * these are copied under that PC's folder in WORKSTATIONS. With /XP n, only that XP's file and the
 * Sysconfig files are written. A non-virtual XP is reported and nothing is written. A copy XP
 * takes its original's rows and DCP file. A missing data adapter DLL stops the run.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Setupmaker.Tests
{
    // Setupmaker with no argument, and with /XP n
    public class SetupTests
    {
        /// <summary>
        /// XP 5 and XP 6 run on PC1, XP 7 runs on PC2, and XP 8 is not virtual. Only the virtual XP
        /// 5 names ADFWrapper, so PC1 gets one data adapter and PC2 gets none. The Channels rows
        /// give XP 5 two channels and XP 6 one. The RXP List rows are (sender, receiver).
        /// </summary>
        const string Rows = @"
            INSERT INTO XProcessor (XProcessorNumber, VirtualXP, RunsAtPCName, ProtocolList, CopyOfNr) VALUES
                (5, true, 'PC1', 'ADFWrapper', 0), (6, true, 'PC1', NULL, 0), (7, true, 'PC2', '', 0), (8, false, 'PC2', 'ADFWrapper', 0);
            INSERT INTO Channels VALUES (5), (5), (6), (8);
            INSERT INTO ""RXP List"" VALUES (5, 6), (6, 5), (7, 5), (8, 6);";

        /// <summary>
        /// This is the path below each PC's folder in WORKSTATIONS where the run copies its files.
        /// </summary>
        const string Remote = "d$/Software/System/Setup/";

        [Fact]
        public void EveryVirtualXPIsSetUpOnItsWorkstation()
        {
            using (var installation = new Installation(Rows, 5, 6, 7, 8))
            {
                Assert.Equal(0, installation.Setupmaker(null).ExitCode);

                var xp05 = installation.VxpConfiguration(5);
                Assert.Equal(5, (int)xp05["Address"]);
                Assert.Equal(5, (int)xp05["XProcessor"]["m_XProcessorNumber"]);
                Assert.Equal(2, xp05["Channels"].Count());
                // RxItems are the rows that XP 5 receives, listed by sender: (6,5) and (7,5).
                // TxItems are the rows that XP 5 sends, listed by receiver: (5,6).
                Assert.Equal(new[] { 6, 7 }, xp05["RxItems"].Select(r => (int)r["XProcessorNumber"]));
                Assert.Equal(new[] { 6 }, xp05["TxItems"].Select(r => (int)r["XProcessorNrTo"]));
                Assert.Single(installation.VxpConfiguration(6)["Channels"]);
                // XP 8 is not virtual, so its folder stays empty.
                Assert.Empty(Installation.Files(installation.XPFolder(8)));

                var pc1 = installation.WinControllerSetting("PC1");
                Assert.Equal(new[] { "VXP05", "VXP06" }, pc1["Controllers"].Select(c => (string)c["ControllerName"]));
                Assert.Equal(installation.Plugin, ((string)pc1["DataAdapters"].Single()["DllPath"]).Replace('\\', '/'));
                var pc2 = installation.WinControllerSetting("PC2");
                Assert.Equal(new[] { "VXP07" }, pc2["Controllers"].Select(c => (string)c["ControllerName"]));
                Assert.Empty(pc2["DataAdapters"]);

                Assert.Equal(new[]
                {
                    "PC1/" + Remote + "Sysconfig/PC1_WinControllerSettings.json",
                    "PC1/" + Remote + "XP/XP05/vxpconfiguration.json",
                    "PC1/" + Remote + "XP/XP06/vxpconfiguration.json",
                    "PC2/" + Remote + "Sysconfig/PC2_WinControllerSettings.json",
                    "PC2/" + Remote + "XP/XP07/vxpconfiguration.json"
                }, Installation.Files(installation.Workstations));
            }
        }

        [Fact]
        public void OneXPIsSetUpAlone()
        {
            using (var installation = new Installation(Rows, 5, 6, 7, 8))
            {
                // With /XP 6, XP06's configuration is written, and both PCs' Sysconfig files are
                // still produced.
                Assert.Equal(0, installation.Setupmaker(null, "/XP", "6").ExitCode);

                Assert.Equal(new[]
                {
                    "Sysconfig/PC1_WinControllerSettings.json",
                    "Sysconfig/PC2_WinControllerSettings.json",
                    "XP/XP06/vxpconfiguration.json"
                }, Installation.Files(installation.SetupFolder));
            }
        }

        [Fact]
        public void AnXPWithNoVXPEntryIsLoggedAndNothingIsWritten()
        {
            using (var installation = new Installation(Rows, 5, 6, 7, 8))
            {
                var run = installation.Setupmaker(null, "/XP", "8");

                // XP 8 has VirtualXP set to false, so it counts as having no VXP entry.
                Assert.Contains("No VXP entry was found for XP number: 8", run.Error);
                Assert.Empty(Installation.Files(installation.SetupFolder));
                Assert.Empty(Installation.Files(installation.Workstations));
            }
        }

        [Fact]
        public void ACopyTakesItsOriginalsRowsDcpFileAnd1131Files()
        {
            // XP 9 has CopyOfNr 5 and no channels of its own, so the two channels in its file come
            // from XP 5.
            const string rows = @"
                INSERT INTO XProcessor (XProcessorNumber, VirtualXP, RunsAtPCName, CopyOfNr) VALUES (5, true, 'PC1', 0), (9, true, 'PC2', 5);
                INSERT INTO Channels VALUES (5), (5);";
            using (var installation = new Installation(rows, 5, 9))
            {
                File.WriteAllText(Path.Combine(installation.XPFolder(5), "PAL1131_XP05.dcp"), "");
                // Notes.txt shows that only the DCP file goes to the workstation, not everything
                // in the original's folder.
                File.WriteAllText(Path.Combine(installation.XPFolder(5), "Notes.txt"), "");

                Assert.Equal(0, installation.Setupmaker(null).ExitCode);

                Assert.Equal(2, installation.VxpConfiguration(9)["Channels"].Count());
                string dcp = (string)installation.WinControllerSetting("PC2")["Controllers"].Single()["DCPFilePath"];
                // The DCP path points into the original XP05 folder, not into XP09's.
                Assert.Equal(Path.Combine(installation.XPFolder(5), "PAL1131_XP05.dcp"), dcp.Replace('\\', '/'));
                Assert.Equal(new[]
                {
                    "PC2/" + Remote + "Sysconfig/PC2_WinControllerSettings.json",
                    "PC2/" + Remote + "XP/XP05/PAL1131_XP05.dcp",
                    "PC2/" + Remote + "XP/XP09/vxpconfiguration.json"
                }, Installation.Files(installation.Workstations).Where(f => f.StartsWith("PC2/")));
            }
        }

        [Fact]
        public void ADataAdapterWhoseDllIsMissingStopsTheRun()
        {
            using (var installation = new Installation(Rows, 5, 6, 7, 8))
            {
                // Deleting the DLL leaves XP 5's ADFWrapper entry without a file on disk.
                File.Delete(installation.Plugin);

                var run = installation.Setupmaker(null);

                Assert.NotEqual(0, run.ExitCode);
                Assert.Contains("FileNotFoundException: The given data adapter cannot be found", run.Error);
                // The Sysconfig folder stays empty, so the run stops before it writes any settings
                // file.
                Assert.Empty(Installation.Files(Path.Combine(installation.SetupFolder, "Sysconfig")));
            }
        }
    }
}
