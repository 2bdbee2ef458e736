/*
 * Drives a running service through its fixture: it reads settings and the task table over the
 * client, saves a new task with source and destination folders, then polls the per-task status
 * until the service has picked the task up and checks that the task is reported idle.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace AldaroService.Tests
{
    [Collection("service")]
    public class ServiceTests
    {
        private readonly ServiceFixture service;

        public ServiceTests(ServiceFixture fixture)
        {
            service = fixture;
        }

        [Fact]
        public void StartedServiceServesSettingsAndPicksUpANewTask()
        {
            DataSet settings = service.Client.Get_DS_ServiceSettings();
            Assert.Equal("en-US", settings.Tables[0].Rows.Find("Language")["Value"]);
            Assert.NotNull(service.Client.Get_DS_Main().Tables["Profile"]);

            string id = service.SaveTask("Service pick-up", row =>
            {
                row["SourceFolder"] = "/tmp/aldaro-src";
                row["DestinationFolder"] = "/tmp/aldaro-dst";
            });

            Assert.True(File.Exists(Path.Combine(ServiceFixture.DataPath, "Db", "db.xml")));
            // Polls for up to 30 seconds because the service finds the task on its own. The
            // fixture's Output is appended to the failure message so that a timeout shows it.
            Assert.True(ServiceFixture.WaitUntil(() => service.Status(id) != null, TimeSpan.FromSeconds(30)),
                "the new task never appeared in Get_DT_Results:\n" + service.Output);
            DataRow status = service.Status(id);
            // A task that was just saved and has not run yet reports these two text values and is
            // not backing up.
            Assert.Equal("backup", status["LastRunTime"]);
            Assert.Equal("manually", status["NextRunTime"]);
            Assert.False((bool)status["IsBackuping"]);
        }
    }
}
