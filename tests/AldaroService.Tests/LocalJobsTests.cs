/*
 * Runs local-folder tasks through the service and checks the results on disk and in the task's
 * status row, history table and log. Task saves a task row through SaveTask. RunAndWait or RunAll
 * start runs through the manual-start list and wait for them to finish. Idle defines "finished":
 * the history has gained a row and IsBackuping is false, which is why callers count history rows
 * before starting a run. Edit and Remove change the saved task set through Get_DS_Main and
 * Save_DS_Main. Tree and Fresh rebuild each test's folders under Work, so every test starts from
 * its own trees.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Ionic.Zip;
using Xunit;
using Status = global::Aldaro.FinishStatus;

namespace AldaroService.Tests
{
    /// <summary>
    /// Local backup, zip, restore and sync tasks run by the service as the GUI drives them (a task
    /// row saved through the Client, then Run / Run all / Restore / Stop through the manual-start
    /// and cancel lists); the results are read on disk and in the status, log and history.
    /// </summary>
    [Collection("service")]
    public class LocalJobsTests
    {
        /// <summary>
        /// All source and destination trees are created under this folder.
        /// </summary>
        private const string Work = "/tmp/aldaro-localjobs";
        private readonly ServiceFixture service;

        public LocalJobsTests(ServiceFixture fixture)
        {
            service = fixture;
        }

        [Fact]
        public void BackupToAFolderCopiesTheTree()
        {
            string source = Tree("folder-src", "a.txt", "sub/b.txt", "sub/deep/c.txt");
            string destination = Fresh("folder-dst");
            string id = Task("Folder backup", source, destination);

            // RunAndWait starts the task manually and returns its finish status as a byte.
            Assert.Equal((byte)Status.Success, service.RunAndWait(id));
            Assert.Equal(new[] { "a.txt", "sub/b.txt", "sub/deep/c.txt" }, Files(destination));
            Assert.Equal("sub/deep/c.txt", File.ReadAllText(destination + "/sub/deep/c.txt"));
            // The last history row records the run's status and the source and destination it
            // used.
            DataRow history = LastHistory(id);
            Assert.Equal((byte)Status.Success, history["Status"]);
            Assert.Equal(source, history["Source"]);
            Assert.Equal(destination, history["Destination"]);
            // The log's summary counts the three files found and the three copied.
            Assert.Contains("All files: 3, processed files: 3.", Log(id));
        }

        [Fact]
        public void BackupMakesADestinationWrittenFromTheRootWithBackslashes()
        {
            string source = Tree("backslash-src", "a.txt");
            string destination = Fresh("backslash-dst") + "/new";
            // Every '/' is turned into '\', giving \tmp\aldaro-localjobs\backslash-dst\new. The
            // run must still land in the Unix folder and create the missing "new" level.
            string id = Task("Backslash backup", source, destination.Replace('/', '\\'));

            Assert.Equal((byte)Status.Success, service.RunAndWait(id));
            Assert.Equal(new[] { "a.txt" }, Files(destination));
        }

        [Fact]
        public void RestoreFromAFolderCopiesTheBackupBack()
        {
            string source = Tree("restore-src", "a.txt", "sub/b.txt");
            string destination = Fresh("restore-dst");
            string id = Task("Folder restore", source, destination);
            Assert.Equal((byte)Status.Success, service.RunAndWait(id));
            // One file is removed and one is changed, so the restore has to both recreate and
            // overwrite.
            File.Delete(source + "/a.txt");
            File.WriteAllText(source + "/sub/b.txt", "changed");

            Assert.Equal((byte)Status.RestoreSuccess, service.RunAndWait(id, restore: true));
            Assert.Equal("a.txt", File.ReadAllText(source + "/a.txt"));
            Assert.Equal("sub/b.txt", File.ReadAllText(source + "/sub/b.txt"));
            DataRow history = LastHistory(id);
            // In a restore's history row, Source and Destination are swapped relative to the
            // task's own settings.
            Assert.Equal(destination, history["Source"]);
            Assert.Equal(source, history["Destination"]);
        }

        [Fact]
        public void BackupToAZipMakesAnEncryptedArchiveAndUpdatesIt()
        {
            string source = Tree("zip-src", "a.txt", "sub/b.txt", "empty/");
            File.WriteAllText(source + "/big.txt", new string('x', 4000));
            string destination = Fresh("zip-dst");
            string id = Task("Zip backup", source, destination, row =>
            {
                row["zipCompression"] = true;
                row["zipPassword"] = "secret";
                row["EncryptionMethod"] = 3;
                row["CompressionQuality"] = 1;
                row["deleteIfNotExistsInSource"] = true;
                // Action 1 overwrites existing entries. Together with deleteIfNotExistsInSource,
                // this lets the second run prune the archive.
                row["ActionIfDestinationFileExists"] = 1;
            });

            Assert.Equal((byte)Status.Success, service.RunAndWait(id));
            string zip = destination + "/zip-src.zip";
            using (ZipFile archive = ZipFile.Read(zip))
            {
                // Names are sorted ordinally for the comparison; the empty folder is kept as the
                // directory entry "empty/".
                Assert.Equal(new[] { "a.txt", "big.txt", "empty/", "sub/b.txt" }, archive.Entries.Select(e => e.FileName).OrderBy(n => n, StringComparer.Ordinal));
                Assert.Equal(EncryptionAlgorithm.WinZipAes256, archive["a.txt"].Encryption);
                Assert.True(archive["big.txt"].CompressedSize < 1000);
                var content = new MemoryStream();
                // The entry is encrypted, so it can only be read with its password.
                archive["sub/b.txt"].ExtractWithPassword(content, "secret");
                Assert.Equal("sub/b.txt", System.Text.Encoding.ASCII.GetString(content.ToArray()));
            }

            // The second run updates the archive: a file gone from the source is pruned, a new
            // one is added, and the empty folder already there raises no warning.
            File.Delete(source + "/a.txt");
            File.WriteAllText(source + "/c.txt", "c.txt");
            Assert.Equal((byte)Status.Success, service.RunAndWait(id));
            using (ZipFile archive = ZipFile.Read(zip))
                Assert.Equal(new[] { "big.txt", "c.txt", "empty/", "sub/b.txt" }, archive.Entries.Select(e => e.FileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.DoesNotContain("warning", Log(id));
        }

        [Fact]
        public void RestoreFromAZipExtractsTheArchiveIntoTheSource()
        {
            string source = Tree("unzip-src", "a.txt", "sub/b.txt", "empty/");
            string destination = Fresh("unzip-dst");
            string id = Task("Zip restore", source, destination, row =>
            {
                row["zipCompression"] = true;
                row["archiveFolder"] = "archive-*Y4";
            });
            Assert.Equal((byte)Status.Success, service.RunAndWait(id));
            // The whole source folder is removed, so the restore has to recreate it.
            Directory.Delete(source, true);

            Assert.Equal((byte)Status.RestoreSuccess, service.RunAndWait(id, restore: true));
            Assert.Equal(new[] { "a.txt", "sub/b.txt" }, Files(source));
            Assert.Equal("sub/b.txt", File.ReadAllText(source + "/sub/b.txt"));
            Assert.True(Directory.Exists(source + "/empty"));
            Assert.EndsWith("archive-" + DateTime.Now.Year + ".zip", (string)LastHistory(id)["Source"]);
        }

        [Fact]
        public void SyncCopiesInTheChosenDirections()
        {
            // All three tasks, one per direction, are saved before any of them runs and are then
            // started together.
            var ids = new string[3];
            for (int direction = 0; direction < 3; direction++)
            {
                string source = Tree("sync" + direction + "-src", "s.txt");
                string destination = Tree("sync" + direction + "-dst", "d.txt");
                // The lambda captures this copy instead of the for loop's shared variable.
                int d = direction;
                ids[direction] = Task("Sync " + direction, source, destination, row =>
                {
                    row["TaskType"] = 100;
                    row["syncDirection"] = d;
                });
            }

            Assert.All(RunAll(ids), status => Assert.Equal((byte)Status.Success, status));
            // Direction 0 copies s.txt only into the destination, 1 copies d.txt only back into
            // the source, and 2 does both.
            Assert.Equal(new[] { "d.txt", "s.txt" }, Files(Work + "/sync0-dst"));
            Assert.Equal(new[] { "s.txt" }, Files(Work + "/sync0-src"));
            Assert.Equal(new[] { "d.txt" }, Files(Work + "/sync1-dst"));
            Assert.Equal(new[] { "d.txt", "s.txt" }, Files(Work + "/sync1-src"));
            Assert.Equal(new[] { "d.txt", "s.txt" }, Files(Work + "/sync2-dst"));
            Assert.Equal(new[] { "d.txt", "s.txt" }, Files(Work + "/sync2-src"));
        }

        [Fact]
        public void CancelStopsARunningCopyAndTheNextRunCopiesAgain()
        {
            string source = Tree("cancel-src");
            // Four files of 512L << 20 = 536,870,912 bytes each, 2 GiB in total, so copying is
            // still going on when the cancel comes.
            for (int i = 0; i < 4; i++)
                using (FileStream big = File.Create(source + "/big" + i + ".bin"))
                    big.SetLength(512L << 20);
            string destination = Fresh("cancel-dst");
            string id = Task("Cancel", source, destination);
            Assert.True(ServiceFixture.WaitUntil(() => service.Status(id) != null, TimeSpan.FromSeconds(30)));
            // The current row count lets Idle spot the cancelled run by its one extra history row.
            int before = History(id).Rows.Count;

            service.Client.Save_ManualStartList(id);
            // The "as bool?" cast also accepts a missing status row, which simply counts as not
            // running yet.
            Assert.True(ServiceFixture.WaitUntil(() => service.Status(id)?["IsBackuping"] as bool? == true, TimeSpan.FromSeconds(30)));
            service.Client.Save_CancelList(id);
            // A cancelled run also adds a history row, so waiting for before + 1 waits for the
            // cancel to finish.
            Assert.True(ServiceFixture.WaitUntil(() => Idle(id, before + 1), TimeSpan.FromSeconds(60)));
            Assert.Equal((byte)Status.Abort, service.Status(id)["LastRunStatus"]);
            // Fewer than four full-size copies in the destination proves the copying stopped
            // partway.
            Assert.True(Directory.GetFiles(destination).Count(f => new FileInfo(f).Length == 512L << 20) < 4);

            // The source is replaced by a single small file to show that the next run copies
            // normally after a cancel.
            Directory.Delete(source, true);
            Tree("cancel-src", "a.txt");
            Assert.Equal((byte)Status.Success, service.RunAndWait(id));
            Assert.True(File.Exists(destination + "/a.txt"));
            // The destination is deleted to free the space taken by the large copies.
            Directory.Delete(destination, true);
        }

        [Fact]
        public void TempFilesAreCleanedUpBesideTheRuns()
        {
            // Files are left in the Tmp and TmpZip folders under the service's data path. The
            // service must remove them on its own, with no task run, within 30 seconds.
            string tmp = Path.Combine(ServiceFixture.DataPath, "Tmp", "left.zip");
            string tmpZip = Path.Combine(ServiceFixture.DataPath, "TmpZip", "left.tmp");
            Directory.CreateDirectory(Path.GetDirectoryName(tmp));
            Directory.CreateDirectory(Path.GetDirectoryName(tmpZip));
            File.WriteAllText(tmp, "x");
            File.WriteAllText(tmpZip, "x");

            Assert.True(ServiceFixture.WaitUntil(() => !File.Exists(tmp) && !File.Exists(tmpZip), TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void IntervalTaskRunsOnItsOwnAndBacksUpAgainAfterARestore()
        {
            string source = Tree("interval-src", "a.txt");
            string destination = Fresh("interval-dst");
            string id = Task("Interval", source, destination, row =>
            {
                // SchedulerType 0 with Manually off gives an interval schedule. ExecuteEvery is in
                // ticks: 4 s is 40,000,000 ticks.
                row["SchedulerType"] = 0;
                row["SchedulerType4_Manually"] = false;
                row["SchedulerType0_ExecuteEvery"] = TimeSpan.FromSeconds(4).Ticks;
            });
            // The finally block removes the task so that its schedule does not keep running during
            // later tests in the collection.
            try
            {
                // Waits for the first scheduled run; nothing starts this task by hand.
                Assert.True(ServiceFixture.WaitUntil(() => Idle(id, 1), TimeSpan.FromSeconds(30)), "the interval task never ran");
                Assert.Equal((byte)Status.Success, History(id).Rows[0]["Status"]);
                Assert.True(File.Exists(destination + "/a.txt"));

                File.Delete(source + "/a.txt");
                // The restore adds the second history row.
                Assert.Equal((byte)Status.RestoreSuccess, service.RunAndWait(id, restore: true));
                Assert.True(File.Exists(source + "/a.txt"));
                // The next scheduled run is a backup again, not one more restore.
                Assert.True(ServiceFixture.WaitUntil(() => Idle(id, 3), TimeSpan.FromSeconds(30)));
                // The third history row is the next scheduled run.
                Assert.Equal((byte)Status.Success, History(id).Rows[2]["Status"]);
            }
            finally
            {
                Remove(id);
            }
        }

        [Fact]
        public void StartupTaskRunsWhenTheServiceStartsAndAManualTaskCanStillBeRestored()
        {
            string source = Tree("startup-src", "a.txt");
            string destination = Fresh("startup-dst");
            // SchedulerStartup makes the task run when the service starts.
            string id = Task("Startup", source, destination, row => row["SchedulerStartup"] = true);
            string manualSource = Tree("startup-manual-src", "m.txt");
            string manual = Task("Manual", manualSource, Fresh("startup-manual-dst"));
            Assert.Equal((byte)Status.Success, service.RunAndWait(manual));

            // keepData keeps the saved tasks and their history across the restart.
            service.Restart(keepData: true);

            Assert.True(ServiceFixture.WaitUntil(() => Idle(id, 1), TimeSpan.FromSeconds(30)), "the startup task did not run:\n" + service.Output);
            Assert.True(File.Exists(destination + "/a.txt"));
            // The manual task still has one history row, so the restart did not run it.
            Assert.Equal(1, History(manual).Rows.Count);
            // The restarted service reads back where the manual task's last backup went.
            File.Delete(manualSource + "/m.txt");
            Assert.Equal((byte)Status.RestoreSuccess, service.RunAndWait(manual, restore: true));
            Assert.True(File.Exists(manualSource + "/m.txt"));
        }

        [Fact]
        public void ATaskDeletedBeforeAnyRunLeavesTheOthersRunning()
        {
            // Freshly started, the service has not read the history yet.
            service.Restart();
            // Both tasks are saved right after the restart, before the service has any history for
            // them.
            string kept = Task("Kept", Tree("delete-src", "a.txt"), Fresh("delete-dst"));
            string deleted = Task("Deleted", Tree("delete-src2"), Fresh("delete-dst2"));
            // The task to be deleted has to be known to the service first, so the removal happens
            // after it was picked up but before it ever ran.
            Assert.True(ServiceFixture.WaitUntil(() => service.Status(deleted) != null, TimeSpan.FromSeconds(30)));

            Remove(deleted);
            Assert.Equal((byte)Status.Success, service.RunAndWait(kept));
            Assert.True(File.Exists(Work + "/delete-dst/a.txt"));
        }

        [Fact]
        public void AWarningRunDoesNotMarkTheNextRun()
        {
            // Fresh only returns the path, so the source folder does not exist on the first run.
            string source = Fresh("warning-src");
            string destination = Fresh("warning-dst");
            string id = Task("Warning", source, destination);

            // A missing source is logged as a warning.
            Assert.Equal((byte)Status.Warning, service.RunAndWait(id));
            Assert.Contains("warning", Log(id));

            // Creating the source lets the next run succeed, which shows the earlier warning did
            // not carry over.
            Tree("warning-src", "a.txt");
            Assert.Equal((byte)Status.Success, service.RunAndWait(id));
            Assert.True(File.Exists(destination + "/a.txt"));
        }

        [Fact]
        public void BackupFiltersPickFoldersFilesAttributesAndDepth()
        {
            string source = Tree("filter-src", "a.txt", "b.log", ".hidden.txt", "ro.txt", "keep/k.txt", "keep/deeper/d.txt", "skip/s.txt");
            // The read-only attribute is what skipReadOnly is meant to catch.
            File.SetAttributes(source + "/ro.txt", FileAttributes.ReadOnly);
            // Expected result a.txt and keep/k.txt: skip/ is excluded by the folder filter, b.log
            // fails the *.txt include, the dot-named file counts as hidden, ro.txt is read-only,
            // and keep/deeper is below depth 1.
            string excluding = Task("Filters exclude", source, Fresh("filter-dst1"), row =>
            {
                row["FolderFilter"] = "skip";
                row["FolderFilterIsInclude"] = false;
                row["FileFilter"] = "*.txt";
                row["FileFilterIsInclude"] = true;
                row["skipHidden"] = true;
                row["skipReadOnly"] = true;
                // IncludeSubFolder 1 together with SubFolderLevel 1 limits the copy to one folder
                // level below the source.
                row["IncludeSubFolder"] = 1;
                row["SubFolderLevel"] = 1;
            });
            // Expected result: every top-level file except the excluded b.log, plus keep/k.txt.
            // Neither skip/ nor keep/deeper/ reaches the destination.
            string including = Task("Filters include", source, Fresh("filter-dst2"), row =>
            {
                row["FolderFilter"] = "keep";
                row["FolderFilterIsInclude"] = true;
                row["FileFilter"] = "b.log";
                row["FileFilterIsInclude"] = false;
            });

            Assert.All(RunAll(excluding, including), status => Assert.Equal((byte)Status.Success, status));
            Assert.Equal(new[] { "a.txt", "keep/k.txt" }, Files(Work + "/filter-dst1"));
            Assert.Equal(new[] { ".hidden.txt", "a.txt", "keep/k.txt", "ro.txt" }, Files(Work + "/filter-dst2"));
        }

        [Fact]
        public void ActionIfTheDestinationFileExists()
        {
            DateTime hourAgo = DateTime.Now.AddHours(-1);
            string source = Tree("exists-src");
            Write(source + "/same.txt", "12345", hourAgo);
            Write(source + "/diff.txt", "12345", hourAgo);
            var ids = new string[4];
            for (int action = 0; action < 4; action++)
            {
                string destination = Tree("exists-dst" + action);
                // same.txt has the source's 5-byte size and is an hour older than the source.
                // diff.txt is 3 bytes and newer than the source.
                Write(destination + "/same.txt", "abcde", hourAgo.AddHours(-1));
                Write(destination + "/diff.txt", "abc", DateTime.Now);
                int a = action;
                ids[action] = Task("Exists " + action, source, destination, row => row["ActionIfDestinationFileExists"] = a);
            }

            Assert.All(RunAll(ids), status => Assert.Equal((byte)Status.Success, status));
            // 0 skips, 1 overwrites, 2 overwrites an older file, 3 overwrites a file of another size.
            Assert.Equal(new[] { "abcde", "abc" }, Contents(Work + "/exists-dst0", "same.txt", "diff.txt"));
            Assert.Equal(new[] { "12345", "12345" }, Contents(Work + "/exists-dst1", "same.txt", "diff.txt"));
            Assert.Equal(new[] { "12345", "abc" }, Contents(Work + "/exists-dst2", "same.txt", "diff.txt"));
            Assert.Equal(new[] { "abcde", "12345" }, Contents(Work + "/exists-dst3", "same.txt", "diff.txt"));
        }

        [Fact]
        public void MirrorAndDeleteOptionsRemoveWhatTheyShould()
        {
            string mirrorSource = Tree("mirror-src", "a.txt");
            // The destination holds a stale file and a folder that exist only there, so both must
            // go.
            string mirrorDestination = Tree("mirror-dst", "stale.txt", "old/x.txt");
            string mirror = Task("Mirror", mirrorSource, mirrorDestination, row =>
            {
                row["deleteIfNotExistsInSource"] = true;
                row["deleteEmptyFoldersFromDestination"] = true;
            });
            string moveSource = Tree("move-src", "a.txt", "sub/b.txt");
            // The expected folder name uses today's date as yyyy-MM-dd, which the *Y4-*M-*D
            // pattern in the Move task's destination expands to.
            string moved = Fresh("move-" + DateTime.Today.ToString("yyyy-MM-dd"));
            // Deleting after a successful copy and removing emptied source folders should leave
            // the source folder with no entries at all.
            string move = Task("Move", moveSource, Work + "/move-*Y4-*M-*D", row =>
            {
                row["deleteIfCopyIsSuccesful"] = true;
                row["deleteEmptyFoldersFromSource"] = true;
            });

            Assert.All(RunAll(mirror, move), status => Assert.Equal((byte)Status.Success, status));
            Assert.Equal(new[] { "a.txt" }, Files(mirrorDestination));
            Assert.False(Directory.Exists(mirrorDestination + "/old"));
            Assert.Equal(new[] { "a.txt", "sub/b.txt" }, Files(moved));
            Assert.Empty(Directory.GetFileSystemEntries(moveSource));
        }

        [Fact]
        public void SyncMirrorActionsDecideWhichExistingFilesAreOverwritten()
        {
            DateTime hourAgo = DateTime.Now.AddHours(-1);
            string source = Tree("syncaction-src");
            foreach (string name in new[] { "older.txt", "newer.txt", "big.txt", "small.txt" })
                Write(source + "/" + name, "12345", hourAgo);
            var ids = new string[5];
            for (int action = 0; action < 5; action++)
            {
                string destination = Tree("syncaction-dst" + action);
                // Every source file is 5 bytes and an hour old. On the destination side, older.txt
                // is two hours old, newer.txt is current, big.txt is 11 bytes and small.txt 1
                // byte, the last two dated like the source.
                Write(destination + "/older.txt", "dest-older", hourAgo.AddHours(-1));
                Write(destination + "/newer.txt", "dest-newer", DateTime.Now);
                Write(destination + "/big.txt", "dest-bigger", hourAgo);
                Write(destination + "/small.txt", "d", hourAgo);
                int a = action;
                ids[action] = Task("Sync action " + action, source, destination, row =>
                {
                    row["TaskType"] = 100;
                    row["syncDirection"] = 0;
                    // Direction 0 copies from source to destination only, so each action is judged
                    // solely by what happens to the destination files.
                    row["syncMirrorAction"] = a;
                });
            }

            Assert.All(RunAll(ids), status => Assert.Equal((byte)Status.Success, status));
            string[] names = { "older.txt", "newer.txt", "big.txt", "small.txt" };
            // Action 0 leaves every existing destination file as it was.
            Assert.Equal(new[] { "dest-older", "dest-newer", "dest-bigger", "d" }, Contents(Work + "/syncaction-dst0", names));
            // 1 overwrites older files, 2 newer ones, 3 smaller ones, 4 larger ones.
            Assert.Equal(new[] { "12345", "dest-newer" }, Contents(Work + "/syncaction-dst1", "older.txt", "newer.txt"));
            Assert.Equal(new[] { "dest-older", "12345" }, Contents(Work + "/syncaction-dst2", "older.txt", "newer.txt"));
            Assert.Equal(new[] { "dest-bigger", "12345" }, Contents(Work + "/syncaction-dst3", "big.txt", "small.txt"));
            Assert.Equal(new[] { "12345", "d" }, Contents(Work + "/syncaction-dst4", "big.txt", "small.txt"));
        }

        [Fact]
        public void ZipRestoreAndPruneKeepToTheFiltersAndDepth()
        {
            string source = Tree("zipfilter-src", "a.txt", "b.log", "sub/c.txt", "sub/deep/d.txt", "bin/e.txt");
            string destination = Fresh("zipfilter-dst");
            // The first backup has no filters, so the archive gets all five files.
            string id = Task("Zip filters", source, destination, row => row["zipCompression"] = true);
            Assert.Equal((byte)Status.Success, service.RunAndWait(id));
            // Filters, depth and pruning are added only after the archive exists, so the restore
            // and the update below meet entries outside them.
            Edit(id, row =>
            {
                row["FolderFilter"] = "bin";
                row["FolderFilterIsInclude"] = false;
                row["FileFilter"] = "*.txt";
                row["FileFilterIsInclude"] = true;
                row["IncludeSubFolder"] = 1;
                row["SubFolderLevel"] = 1;
                row["deleteIfNotExistsInSource"] = true;
            });

            Directory.Delete(source, true);
            Assert.Equal((byte)Status.RestoreSuccess, service.RunAndWait(id, restore: true));
            // Only a.txt and sub/c.txt come back: b.log fails *.txt, bin/e.txt is in the excluded
            // folder, and sub/deep/d.txt is two levels down.
            Assert.Equal(new[] { "a.txt", "sub/c.txt" }, Files(source));

            // With the source empty, an update prunes only the entries the filters and depth cover.
            Directory.Delete(source, true);
            Directory.CreateDirectory(source);
            // The status is not checked here; only the archive's contents matter.
            service.RunAndWait(id);
            using (ZipFile archive = ZipFile.Read(destination + "/zipfilter-src.zip"))
                Assert.Equal(new[] { "b.log", "bin/e.txt", "sub/deep/d.txt" },
                    archive.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        /// <summary>Saves a manual local task from source to destination, all subfolders included.</summary>
        private string Task(string name, string source, string destination, Action<DataRow> setup = null)
        {
            // IncludeSubFolder 0 takes every subfolder level; setup runs last, so a test can
            // override it along with the other settings.
            return service.SaveTask(name, row =>
            {
                row["SourceFolder"] = source;
                row["DestinationFolder"] = destination;
                row["IncludeSubFolder"] = 0;
                setup?.Invoke(row);
            });
        }

        /// <summary>Asks for a run of each task, as the GUI's Run all does, and returns their LastRunStatus once all are done.</summary>
        private byte[] RunAll(params string[] ids)
        {
            // History counts are taken before anything starts, so each task's finish is recognised
            // by one extra row.
            int[] before = ids.Select(id => History(id).Rows.Count).ToArray();
            foreach (string id in ids)
                Assert.True(ServiceFixture.WaitUntil(() => service.Status(id) != null, TimeSpan.FromSeconds(30)), "task " + id + " was not picked up");
            // All tasks are queued before any wait begins, so their runs can overlap.
            foreach (string id in ids)
                service.Client.Save_ManualStartList(id);
            for (int i = 0; i < ids.Length; i++)
                Assert.True(ServiceFixture.WaitUntil(() => Idle(ids[i], before[i] + 1), TimeSpan.FromSeconds(60)), "task " + ids[i] + " did not finish:\n" + service.Output);
            // LastRunStatus is read only after every task is idle, in the same order as the ids.
            return ids.Select(id => (byte)service.Status(id)["LastRunStatus"]).ToArray();
        }

        /// <summary>Whether the task has at least that many history rows and is idle.</summary>
        private bool Idle(string id, int runs)
        {
            DataRow status = service.Status(id);
            // At least that many rows, so extra rows beyond the awaited run also count as done.
            return History(id).Rows.Count >= runs && status != null && !(bool)status["IsBackuping"];
        }

        /// <summary>Changes a saved task as the GUI's task form does and lets the service reload it.</summary>
        private void Edit(string id, Action<DataRow> change)
        {
            DataSet main = service.Client.Get_DS_Main();
            // Profile rows are found by their primary key, the task id parsed as a long.
            change(main.Tables["Profile"].Rows.Find(long.Parse(id)));
            Assert.True(service.Client.Save_DS_Main(main));
            // There is no status change to wait for after an edit, so a fixed 2.5 s pause gives
            // the service time to reload the task.
            Thread.Sleep(2500);
        }

        private void Remove(string id)
        {
            DataSet main = service.Client.Get_DS_Main();
            main.Tables["Profile"].Rows.Find(long.Parse(id)).Delete();
            Assert.True(service.Client.Save_DS_Main(main));
            // The task's status row disappears once the service has dropped it.
            Assert.True(ServiceFixture.WaitUntil(() => service.Status(id) == null, TimeSpan.FromSeconds(30)));
        }

        private DataTable History(string id)
        {
            return service.Client.Get_DS_History(id).Tables[0];
        }

        private DataRow LastHistory(string id)
        {
            DataTable history = History(id);
            // The last row is read as the latest run.
            return history.Rows[history.Rows.Count - 1];
        }

        /// <summary>The task's log as the GUI shows it: status and text of each line.</summary>
        private string Log(string id)
        {
            var log = (DataSet)service.Client.Get_DT_Results(new object[] { id, 0 })[1];
            // Each line becomes "Status Text", so callers can find lines that start with
            // "warning".
            return string.Join("\n", log.Tables[0].Rows.Cast<DataRow>().Select(row => row["Status"] + " " + row["Text"]));
        }

        /// <summary>A path under the work folder that does not exist yet.</summary>
        private static string Fresh(string name)
        {
            // The folder is only deleted, so the caller or the service creates it.
            string path = Path.Combine(Work, name);
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            return path;
        }

        /// <summary>A fresh folder holding the given files (each holding its own name) and folders ("x/").</summary>
        private static string Tree(string name, params string[] entries)
        {
            return ServiceFixture.Files(Path.Combine(Work, name), entries);
        }

        private static void Write(string path, string content, DateTime lastWrite)
        {
            File.WriteAllText(path, content);
            // The date is set after the write, because writing would overwrite the last-write
            // time.
            File.SetLastWriteTime(path, lastWrite);
        }

        /// <summary>The files under a folder, relative and sorted.</summary>
        private static string[] Files(string folder)
        {
            // Substring removes the folder plus its separator. Ordinal sorting puts dot names
            // first and uppercase before lowercase.
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        private static string[] Contents(string folder, params string[] names)
        {
            return names.Select(n => File.ReadAllText(Path.Combine(folder, n))).ToArray();
        }

        [Fact]
        public void SkipRulesKeepTheTargetsOfEmptySourceFiles()
        {
            // The files are all empty, so the run's total length is 0.
            string backupSource = Tree("emptyskip-src");
            File.WriteAllText(backupSource + "/a.txt", "");
            string backupDestination = Tree("emptyskip-dst");
            // Both targets hold "kept" and must keep it: the backup's action 0 skips the existing
            // file, and the sync's mirror action 0 leaves it alone.
            File.WriteAllText(backupDestination + "/a.txt", "kept");
            string backup = Task("Empty skip", backupSource, backupDestination, row => row["ActionIfDestinationFileExists"] = 0);
            string syncSource = Tree("emptysync-src");
            File.WriteAllText(syncSource + "/a.txt", "");
            string syncDestination = Tree("emptysync-dst");
            File.WriteAllText(syncDestination + "/a.txt", "kept");
            string sync = Task("Empty sync", syncSource, syncDestination, row =>
            {
                row["TaskType"] = 100;
                row["syncDirection"] = 0;
                row["syncMirrorAction"] = 0;
            });

            Assert.All(RunAll(backup, sync), status => Assert.Equal((byte)Status.Success, status));
            Assert.Equal("kept", File.ReadAllText(backupDestination + "/a.txt"));
            Assert.Equal("kept", File.ReadAllText(syncDestination + "/a.txt"));
        }

        [Fact]
        public void ACopyAfterAFailedCopyCountsAsCopied()
        {
            // The top folder's files are copied before the subfolder's: clash.txt fails, as a
            // folder of that name stands at the target, and sub/b.txt is copied after it.
            string source = Tree("aftererror-src", "clash.txt", "sub/b.txt");
            // "clash.txt/" creates a folder with the same name as the source file, so copying that
            // file must fail.
            string destination = Tree("aftererror-dst", "clash.txt/");
            string id = Task("After error", source, destination);

            // The status is not checked, because the failed file affects it; only the later copy
            // and the log matter here.
            service.RunAndWait(id);
            Assert.Equal("sub/b.txt", File.ReadAllText(destination + "/sub/b.txt"));
            // Two files are counted and one is processed, and there is no warning line about
            // b.txt, so the copy after the failure counted as a normal copy.
            Assert.Contains("All files: 2, processed files: 1.", Log(id));
            Assert.DoesNotContain(Log(id).Split('\n'), line => line.StartsWith("warning") && line.Contains("b.txt"));

            // The restore copies the same way: clash.txt fails on the folder now in the source.
            Directory.Delete(destination + "/clash.txt");
            File.WriteAllText(destination + "/clash.txt", "clash.txt");
            File.Delete(source + "/clash.txt");
            Directory.CreateDirectory(source + "/clash.txt");
            File.Delete(source + "/sub/b.txt");
            service.RunAndWait(id, restore: true);
            Assert.Equal("sub/b.txt", File.ReadAllText(source + "/sub/b.txt"));
            Assert.Contains("All files: 2, processed files: 1.", Log(id));
            Assert.DoesNotContain(Log(id).Split('\n'), line => line.StartsWith("warning") && line.Contains("b.txt"));
        }

        [Fact]
        public void ZipBackupAndRestoreOfMoreThan2GB()
        {
            string source = Tree("bigzip-src", "a.txt");
            using (FileStream big = File.Create(source + "/big.bin"))
                big.SetLength((2L << 30) + 4096);
            string destination = Fresh("bigzip-dst");
            string id = Task("Big zip", source, destination, row => row["zipCompression"] = true);
            // The finally block deletes both folders to free the space the 2 GiB file and its
            // archive take.
            try
            {
                Assert.Equal((byte)Status.Success, service.RunAndWait(id));
                using (ZipFile archive = ZipFile.Read(destination + "/bigzip-src.zip"))
                    Assert.Equal((2L << 30) + 4096, archive["big.bin"].UncompressedSize);

                Directory.Delete(source, true);
                Assert.Equal((byte)Status.RestoreSuccess, service.RunAndWait(id, restore: true));
                Assert.Equal("a.txt", File.ReadAllText(source + "/a.txt"));
                // The restored file must have exactly the original length.
                Assert.Equal((2L << 30) + 4096, new FileInfo(source + "/big.bin").Length);
            }
            finally
            {
                foreach (string folder in new[] { source, destination })
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
            }
        }
    }
}
