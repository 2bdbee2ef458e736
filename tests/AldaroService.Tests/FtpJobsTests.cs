/*
 * Runs the service's FTP and SFTP tasks end to end against two loopback servers whose folders are
 * also on this disk, so every result is checked by reading files directly. Each test saves a task
 * with FtpTask, which fills in the address, port, account and passive mode for the chosen protocol
 * before the test's own setup. It then starts the task with Run, which waits for the finish status
 * and fails with the task's log attached when the status is not the expected one. The servers come
 * from the FtpServers class fixture and the service from the shared "service" collection, so these
 * tests do not run in parallel with other tests in that collection. For FTP, a location such as
 * "/bk1" is relative to FtpRoot. For SFTP, the location is an absolute path that is the same on
 * the account and on the disk.
 */
using System;
using System.Data;
using System.IO;
using Aldaro;
using Xunit;

namespace AldaroService.Tests
{
    /// <summary>
    /// FTP and SFTP tasks run by the service as the GUI drives them (a task row saved through the
    /// Client, then a manual start), against pyftpdlib and a private sshd on this machine; the
    /// results are read on the servers' disks and the local disk.
    /// </summary>
    [Collection("service")]
    public class FtpJobsTests : IClassFixture<FtpServers>
    {
        /// <summary>
        /// Local source trees live under this folder, one subfolder per test, so no two tests share
        /// a source.
        /// </summary>
        private const string Work = "/tmp/aldaro-ftpjobs";
        private readonly ServiceFixture service;
        private readonly FtpServers servers;

        /// <summary>
        /// xUnit injects the collection's ServiceFixture and this class's FtpServers; both outlive
        /// every test instance.
        /// </summary>
        public FtpJobsTests(ServiceFixture fixture, FtpServers servers)
        {
            service = fixture;
            this.servers = servers;
        }

        [Fact]
        public void BackupToFtpCopiesTheTreeWithEmptyFolders()
        {
            string source = ServiceFixture.Files(Work + "/ftp-backup", "a.txt", "sub/b.txt", "sub/deep/c.txt", "empty/");
            string id = FtpTask("FTP backup", source, 0, "/bk1");

            Run(id, FinishStatus.Success);
            string root = FtpServers.FtpRoot + "/bk1";
            Assert.Equal("a.txt", File.ReadAllText(root + "/a.txt"));
            Assert.Equal("sub/deep/c.txt", File.ReadAllText(root + "/sub/deep/c.txt"));
            Assert.True(Directory.Exists(root + "/empty"));
        }

        [Fact]
        public void BackupToSftpCreatesTheRootAndMirrorDeletes()
        {
            string source = ServiceFixture.Files(Work + "/sftp-backup", "a.txt", "sub/b.txt", "gone/c.txt");
            // NewSftpFolder only removes the folder, so the first run has to create the remote
            // root itself.
            string root = servers.NewSftpFolder("bk2");
            // Protocol 3 is SFTP; the location is an absolute path on the account, and it is also
            // where the results are read from on disk.
            string id = FtpTask("SFTP backup", source, 3, root, row =>
            {
                row["deleteIfNotExistsInSource"] = true;
                row["deleteEmptyFoldersFromDestination"] = true;
            });
            Run(id, FinishStatus.Success);
            Assert.Equal("sub/b.txt", File.ReadAllText(root + "/sub/b.txt"));
            // After the first run gone/c.txt exists remotely; removing its source folder next
            // gives the second run something to mirror-delete.
            Assert.True(File.Exists(root + "/gone/c.txt"));

            Directory.Delete(source + "/gone", true);
            Run(id, FinishStatus.Success);
            // With both delete options on, the second run removes gone/c.txt and then the folder
            // it leaves empty, while a.txt stays.
            Assert.False(Directory.Exists(root + "/gone"));
            Assert.True(File.Exists(root + "/a.txt"));
        }

        /// <summary>
        /// After a first run, the copies of two files in one subfolder are changed on the server:
        /// x.txt keeps the source's size and gets a later date, y.txt another size and an older date.
        /// </summary>
        [Theory]
        [InlineData(0, true, true)]
        [InlineData(1, false, false)]
        [InlineData(2, true, false)]
        [InlineData(3, true, false)]
        public void BackupToSftpAppliesTheExistsAction(byte action, bool keepsX, bool keepsY)
        {
            string source = ServiceFixture.Files(Work + "/sftp-exists", "sub/deep/x.txt", "sub/deep/y.txt");
            // The action is added to the folder name so each theory case has its own remote
            // folder.
            string root = servers.NewSftpFolder("bk3-" + action);
            string id = FtpTask("SFTP exists " + action, source, 3, root, row => row["ActionIfDestinationFileExists"] = action);
            Run(id, FinishStatus.Success);
            // The new x.txt is 14 characters, the same length as its source content
            // "sub/deep/x.txt", and is dated a day ahead. y.txt becomes 3 characters with an old
            // date. So action 0 keeps both files, 1 overwrites both, 2 overwrites only the older
            // y.txt, and 3 overwrites only y.txt, whose size differs.
            File.WriteAllText(root + "/sub/deep/x.txt", "XXXXXXXXXXXXXX");
            File.SetLastWriteTime(root + "/sub/deep/x.txt", DateTime.Now.AddDays(1));
            File.WriteAllText(root + "/sub/deep/y.txt", "old");
            File.SetLastWriteTime(root + "/sub/deep/y.txt", new DateTime(2000, 1, 1));

            Run(id, FinishStatus.Success);
            Assert.Equal(keepsX ? "XXXXXXXXXXXXXX" : "sub/deep/x.txt", File.ReadAllText(root + "/sub/deep/x.txt"));
            Assert.Equal(keepsY ? "old" : "sub/deep/y.txt", File.ReadAllText(root + "/sub/deep/y.txt"));
        }

        [Fact]
        public void ZipOnSftpIsBackedUpAndRestored()
        {
            string source = ServiceFixture.Files(Work + "/sftp-zip", "a.txt", "sub/b.txt");
            string root = servers.NewSftpFolder("bk4");
            string id = FtpTask("SFTP zip", source, 3, root, row => row["zipCompression"] = true);
            Run(id, FinishStatus.Success);
            // The archive is named after the source folder, and its entry names use forward
            // slashes.
            using (var zip = Ionic.Zip.ZipFile.Read(root + "/sftp-zip.zip"))
                Assert.NotNull(zip["sub/b.txt"]);

            // Called with no entries, Files leaves the source as an empty fresh folder, so only
            // the restore can bring the files back.
            ServiceFixture.Files(source);
            // A restore ends with RestoreSuccess rather than Success.
            Run(id, FinishStatus.RestoreSuccess, true);
            Assert.Equal("sub/b.txt", File.ReadAllText(source + "/sub/b.txt"));
        }

        /// <summary>A restore reads the folder that the task's last backup wrote.</summary>
        [Fact]
        public void RestoreFromFtpBringsTheFilesBack()
        {
            string source = ServiceFixture.Files(Work + "/ftp-restore", "a.txt", "sub/b.txt", "empty/");
            string id = FtpTask("FTP restore", source, 0, "/bk5");
            Run(id, FinishStatus.Success);

            // The source is emptied so that the restore alone has to recreate both files and the
            // empty folder.
            ServiceFixture.Files(source);
            Run(id, FinishStatus.RestoreSuccess, true);
            Assert.Equal("a.txt", File.ReadAllText(source + "/a.txt"));
            Assert.Equal("sub/b.txt", File.ReadAllText(source + "/sub/b.txt"));
            Assert.True(Directory.Exists(source + "/empty"));
        }

        [Fact]
        public void SyncOverFtpCopiesInTheChosenDirections()
        {
            // Directions 0, 1 and 2 are tried in turn. Each gets its own local and remote folders,
            // and each side is seeded with a top-level file and a nested one.
            for (int direction = 0; direction < 3; direction++)
            {
                string local = ServiceFixture.Files(Work + "/ftp-sync" + direction, "local.txt", "sub/local2.txt");
                string remote = ServiceFixture.Files(FtpServers.FtpRoot + "/sync" + direction, "remote.txt", "sub/remote2.txt");
                // The lambda captures this copy rather than the loop variable, which C# shares
                // across all iterations of a for loop.
                int d = direction;
                string id = FtpTask("FTP sync " + direction, local, 0, "/sync" + direction, row =>
                {
                    // TaskType 100 makes the task a sync instead of a backup.
                    row["TaskType"] = 100;
                    row["syncDirection"] = d;
                });

                Run(id, FinishStatus.Success);
                // Direction 0 only pushes local files up, 1 only brings remote files down, and 2
                // does both. So remote2.txt reaches the local side for 1 and 2, and local2.txt
                // reaches the server for 0 and 2. Nested names also prove that subfolders are
                // synced.
                Assert.Equal(direction != 0, File.Exists(local + "/sub/remote2.txt"));
                Assert.Equal(direction != 1, File.Exists(remote + "/sub/local2.txt"));
            }
        }

        [Fact]
        public void CancelStopsAnFtpUploadInFlight()
        {
            string source = ServiceFixture.Files(Work + "/ftp-cancel");
            // 1L << 30 is 1,073,741,824 bytes. SetLength writes no data, and the file is large
            // enough for the upload to still be running when the cancel arrives.
            using (var big = File.Create(source + "/big.bin"))
                big.SetLength(1L << 30);
            string remote = FtpServers.FtpRoot + "/bk7/big.bin";
            string id = FtpTask("FTP cancel", source, 0, "/bk7");
            // The start is requested only after the service has loaded the saved task and shows a
            // status row for it.
            Assert.True(ServiceFixture.WaitUntil(() => service.Status(id) != null, TimeSpan.FromSeconds(30)));

            service.Client.Save_ManualStartList(id);
            // A non-empty partial file on the server shows that the transfer is in flight before
            // the cancel is sent.
            Assert.True(ServiceFixture.WaitUntil(() => File.Exists(remote) && new FileInfo(remote).Length > 0, TimeSpan.FromSeconds(60)));
            service.Client.Save_CancelList(id);
            // IsBackuping turning false marks the end of the cancelled run.
            Assert.True(ServiceFixture.WaitUntil(() => !(bool)service.Status(id)["IsBackuping"], TimeSpan.FromSeconds(60)));

            Assert.Equal((byte)FinishStatus.Abort, (byte)service.Status(id)["LastRunStatus"]);
            // A remote file shorter than 1 GiB proves the upload stopped early; the partial file
            // is then deleted so it does not stay under FtpRoot.
            Assert.True(new FileInfo(remote).Length < 1L << 30);
            File.Delete(remote);
        }

        [Fact]
        public void AWrongPasswordOrAClosedPortFailsTheTask()
        {
            string source = ServiceFixture.Files(Work + "/ftp-fail", "a.txt");
            // The password override is applied after FtpTask's defaults, so only the password is
            // wrong and the rest of the SFTP login is valid.
            string badLogin = FtpTask("SFTP bad login", source, 3, servers.NewSftpFolder("bk8"), row => row["ftp_Dest_UserPassword"] = "wrong");
            // Nothing in the fixture listens on 2199, so the FTP connection is refused.
            string closed = FtpTask("FTP closed port", source, 0, "/bk8", row => row["ftp_Dest_HostPort"] = 2199);

            Run(badLogin, FinishStatus.Failed);
            // The failure's log must carry the server's refusal text.
            Assert.Contains("Permission denied", Log(badLogin));
            Run(closed, FinishStatus.Failed);
            // The Client still gets an answer after two failed runs, which shows the failures did
            // not stop the service.
            Assert.NotNull(service.Client.Get_DS_Main());
        }

        /// <summary>
        /// A 4 GiB file (sparse) that is already on the server is skipped by the exists action 0,
        /// so nothing big is sent; the other file of the backup is still uploaded.
        /// </summary>
        [Fact]
        public void BackupToFtpWithA4GiBFileAlreadyThereUploadsTheRest()
        {
            string source = ServiceFixture.Files(Work + "/ftp-big", "a.txt");
            string root = ServiceFixture.Files(FtpServers.FtpRoot + "/bk12");
            // 4L << 30 is 4,294,967,296 bytes, one more than the largest 32-bit unsigned value.
            // The same size on both sides lets action 0 treat the server copy as already there.
            Sparse(source + "/big.bin");
            Sparse(root + "/big.bin");
            string id = FtpTask("FTP big backup", source, 0, "/bk12", row => row["ActionIfDestinationFileExists"] = 0);

            Run(id, FinishStatus.Success);
            Assert.Equal("a.txt", File.ReadAllText(root + "/a.txt"));
        }

        /// <summary>
        /// A sync both ways whose folders hold the same 4 GiB file (sparse), kept by the mirror
        /// action 0 on both sides, still brings the server's subfolder down.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(3)]
        public void SyncWithA4GiBFileOnBothSidesCopiesTheRest(byte protocol)
        {
            string local = ServiceFixture.Files(Work + "/big-sync" + protocol, "a.txt");
            // SFTP uses a fresh folder in the account's home; FTP uses FtpRoot + "/bigsync", which
            // the task reaches as "/bigsync".
            string remote = protocol == 3 ? servers.NewSftpFolder("bigsync") : FtpServers.FtpRoot + "/bigsync";
            // Only the server side gets sub/r.txt, so the sync has to bring it down.
            ServiceFixture.Files(remote, "sub/r.txt");
            Sparse(local + "/big.bin");
            Sparse(remote + "/big.bin");
            // The folder is made by this test process; opening it to every account lets the
            // server's login read and write in it.
            System.Diagnostics.Process.Start("chmod", "a+rwx " + remote).WaitForExit();
            string id = FtpTask("big sync " + protocol, local, protocol, protocol == 3 ? remote : "/bigsync", row =>
            {
                row["TaskType"] = 100;
                // Direction 2 syncs both ways, and mirror action 0 leaves existing files as they
                // are. So the big file is not sent in either direction, and only a.txt and
                // sub/r.txt move.
                row["syncDirection"] = 2;
                row["syncMirrorAction"] = 0;
            });

            Run(id, FinishStatus.Success);
            Assert.Equal("sub/r.txt", File.ReadAllText(local + "/sub/r.txt"));
            Assert.Equal("a.txt", File.ReadAllText(remote + "/a.txt"));
        }

        /// <summary>
        /// An empty remote folder means the login folder; a sync from there brings down its files
        /// and those of its subfolders (the filters keep other tests' folders out).
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(3)]
        public void SyncWithAnEmptyLocationStartsInTheLoginFolder(byte protocol)
        {
            // An empty location resolves to the login folder: FtpRoot for FTP and the account's
            // home for SFTP.
            string home = protocol == 3 ? FtpServers.SftpHome : FtpServers.FtpRoot;
            // The .e58 extension and the e58a/e58b folder names set these files apart from what
            // other tests leave in the same login folder.
            File.WriteAllText(home + "/top.e58", "top.e58");
            ServiceFixture.Files(home + "/e58a", "a.e58");
            ServiceFixture.Files(home + "/e58b", "b.e58");
            string local = ServiceFixture.Files(Work + "/empty-location" + protocol);
            string id = FtpTask("empty location " + protocol, local, protocol, "", row =>
            {
                row["TaskType"] = 100;
                // Direction 1 only brings remote files down.
                row["syncDirection"] = 1;
                row["FolderFilter"] = "e58a,e58b";
                row["FolderFilterIsInclude"] = true;
                row["FileFilter"] = "*.e58";
                row["FileFilterIsInclude"] = true;
            });

            Run(id, FinishStatus.Success);
            Assert.Equal("top.e58", File.ReadAllText(local + "/top.e58"));
            Assert.Equal("a.e58", File.ReadAllText(local + "/e58a/a.e58"));
            Assert.Equal("b.e58", File.ReadAllText(local + "/e58b/b.e58"));
        }

        /// <summary>
        /// Makes a 4 GiB file (4L &lt;&lt; 30 = 4,294,967,296 bytes) by setting its length without
        /// writing anything, so it uses little real space where the file system stores it sparsely.
        /// </summary>
        private static void Sparse(string path)
        {
            using (var big = File.Create(path))
                big.SetLength(4L << 30);
        }

        /// <summary>Saves a manual task to the FTP server (protocol 0 or 1) or to the SFTP server (protocol 3).</summary>
        private string FtpTask(string name, string source, byte protocol, string location, Action<DataRow> setup = null)
        {
            // Applies the base settings first and the caller's setup last, so setup can override
            // any of them, as the bad-login and closed-port tasks do.
            return service.SaveTask(name, row =>
            {
                bool sftp = protocol == 3;
                row["SourceFolder"] = source;
                // IncludeSubFolder 0 takes every subfolder level.
                row["IncludeSubFolder"] = 0;
                row["TaskDirection"] = 1;
                row["ftp_Dest_Protocol"] = protocol;
                row["ftp_Dest_HostAddress"] = "127.0.0.1";
                // Protocols 0 and 1 both get the FTP port and account; only 3 switches to the SFTP
                // server.
                row["ftp_Dest_HostPort"] = sftp ? FtpServers.SftpPort : FtpServers.FtpPort;
                row["ftp_Dest_UserName"] = sftp ? FtpServers.SftpUser : FtpServers.FtpUser;
                row["ftp_Dest_UserPassword"] = sftp ? FtpServers.SftpPassword : FtpServers.FtpPassword;
                row["ftp_Dest_Location"] = location;
                row["ftp_Dest_IsPassiveMode"] = true;
                setup?.Invoke(row);
            });
        }

        /// <summary>Runs the task (or restores it) and checks how the run ended, showing its log if not as expected.</summary>
        private void Run(string taskId, FinishStatus expected, bool restore = false)
        {
            // RunAndWait returns the run's finish status as a byte.
            byte status = service.RunAndWait(taskId, restore);
            // On a mismatch the message names the status that came back and then lists the whole
            // log.
            Assert.True(status == (byte)expected, "ended " + (FinishStatus)status + ":\n" + Log(taskId));
        }

        /// <summary>The task's log lines as the GUI reads them.</summary>
        private string Log(string taskId)
        {
            // The second item of Get_DT_Results is the DataSet of log lines; each row's columns
            // are joined with " | ", one line per row.
            var log = (DataSet)service.Client.Get_DT_Results(new object[] { taskId, 0 })[1];
            var text = new System.Text.StringBuilder();
            foreach (DataRow row in log.Tables[0].Rows)
                text.AppendLine(string.Join(" | ", row.ItemArray));
            return text.ToString();
        }
    }
}
