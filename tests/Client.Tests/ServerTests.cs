using Client.Business;
using Client.Legacy;
using Client.Properties;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The server jobs against the server stand-in that StandIns starts.
    /// </summary>
    public class ServerTests
    {
        private static void WithoutServer(string setting, Action action)
        {
            object address = Settings.Default[setting];
            Settings.Default[setting] = "http://127.0.0.1:" + StandIns.FreePort() + "/";
            try
            {
                action();
            }
            finally
            {
                Settings.Default[setting] = address;
            }
        }

        [Fact]
        public void VersionCheckIsFalseOnlyWhenANewerVersionIsPublished()
        {
            string own = Helper.GetAppVersion(true);
            ReleaseBradedexLive live = new ReleaseBradedexLive(own);

            live.SendAlive();
            Assert.Contains(own, StandIns.Server.AlivePings);

            StandIns.Server.Version = new Version(own).Major + 1 + ".0.0.0";
            Assert.False(live.CheckVersion().Result);
            StandIns.Server.Version = own;
            Assert.True(live.CheckVersion().Result);
            // An unreachable server also yields true.
            WithoutServer("ReleaseBradedexLive", () => Assert.True(new ReleaseBradedexLive(own).CheckVersion().Result));
        }

        private static DeploymentClient Client(string product)
        {
            // The product name goes to the server in lower case and selects the firmware folder in
            // upper case.
            return new DeploymentClient(product.ToLower(), Settings.Default.DownloadServer, Helper.GetProductDir(), Helper.GetFirmwareDir(product.ToUpper()));
        }

        [Theory]
        [InlineData("BRADEDEX_M3", DeviceType.BRADEDEX_M3)]
        [InlineData("BRADEDEX_SMARTHUB5", DeviceType.BRADEDEX_SMARTHUB5)]
        public async Task PackageSyncStoresTheNewestPackageWhereTheDeviceFindsIt(string product, DeviceType type)
        {
            // Two packages of the same product whose names differ only in the suffix; the asserts
            // expect the later-named one to be stored.
            File.WriteAllText(Path.Combine(StandIns.Packages, product + "_2026-11-02.zip"), "old");
            File.WriteAllText(Path.Combine(StandIns.Packages, product + "_2026-12-01.zip"), "package of " + product);
            DeploymentClient client = Client(product);
            bool completed = false;
            client.UpdateComplete += (sender, e) => completed = true;

            Assert.Equal(DeploymentClient.returnvalues.UPDATE_AVAILABLE, client.Check_Updates());
            await client.UpdateAsync(false);

            Assert.True(completed);
            // The device knows only its type here; FirmwarePackagePath must resolve to the stored
            // package from that alone.
            Business.Device device = new Business.Device();
            device.DeviceInfoBefore.DeviceType = type;
            Assert.Equal(Path.Combine(Helper.GetFirmwareDir(product), product + "_2026-12-01.zip"), device.FirmwarePackagePath);
            Assert.Equal("package of " + product, File.ReadAllText(device.FirmwarePackagePath));
            // A fresh client then sees the stored package as current.
            Assert.Equal(DeploymentClient.returnvalues.NO_UPDATE_AVAILABLE, Client(product).Check_Updates());
        }

        [Fact]
        public async Task PackageSyncReportsAMissingProductAndAMissingServer()
        {
            DeploymentClient missing = Client("BRADEDEX_M3_CHICKENTRACKER");
            bool completed = false;
            missing.UpdateComplete += (sender, e) => completed = true;

            // An unknown product reports FILE_NOT_FOUND, yet UpdateAsync still raises
            // UpdateComplete and stores nothing.
            Assert.Equal(DeploymentClient.returnvalues.FILE_NOT_FOUND, missing.Check_Updates());
            await missing.UpdateAsync(false);
            Assert.True(completed);
            Assert.Empty(Directory.GetFiles(Helper.GetFirmwareDir("BRADEDEX_M3_CHICKENTRACKER")));
            WithoutServer("DownloadServer", () => Assert.Equal(DeploymentClient.returnvalues.CONNECTION_ERROR, Client("BRADEDEX_M2").Check_Updates()));
        }

        [Fact]
        public void UpdateLoggingPostsStartAndFinishedWithTheDeviceAndCredentials()
        {
            // The asserted fields below are what the device record parsed from this buffer must
            // report.
            DeviceInfo info = new DeviceInfo(new byte[] { 0, 6, 80, 0, 3, 7, 2, 0x67, 0x12, 0, 0, (byte)'B', (byte)'E', (byte)'A', (byte)'1', 0, 0, (byte)'H', (byte)'u', (byte)'b' });
            // The email and club name hold plus and ampersand signs, which must survive the post
            // unchanged in both logs.
            Credentials credentials = new Credentials { FancierFirstname = "Jan", FancierLastname = "Peeters", City = "Gent", ClubNumber = "042", Email = "jan+duiven@example.be", ClubName = "Snel & Zeker" };
            int before = StandIns.Server.Logs.Count;

            Logger.UpdateStart(info, "3.12", credentials);
            Logger.UpdateFinished(info, "3.12", credentials);

            // Exactly two logs are added, start before finished.
            Assert.Equal(before + 2, StandIns.Server.Logs.Count);
            var start = StandIns.Server.Logs[before];
            Assert.Equal("start", start["act"]);
            var finished = StandIns.Server.Logs[before + 1];
            Assert.Equal("finished", finished["act"]);
            Assert.Equal(("4711", "3.07", "3.12", "2", "BE", "BRADEDEX_SMARTHUB5", "Hub"), (start["snr"], start["ofw"], start["nfw"], start["hwv"], start["cnt"], start["typ"], start["pro"]));
            Assert.Equal(("Jan", "Peeters", "Gent", "042"), (start["fname"], start["sname"], start["city"], start["clubnr"]));
            Assert.All(new[] { start, finished }, log => Assert.Equal(("jan+duiven@example.be", "Snel & Zeker"), (log["email"], log["club"])));
        }

        [Fact]
        public void LoginChecksTheAccount()
        {
            HttpLogging logging = new HttpLogging(Settings.Default.LoggingUser, Settings.Default.LoggingPassword);

            Assert.True(logging.login());
            Assert.False(logging.login(StandIns.User, "wrong"));
            // After the failed login, sending a start log also reports false.
            Assert.False(logging.send_start_log("c", "p", "1", "1.0", "1.1", "1", "DE", "t", "", "", "", "", "", "", "", ""));
        }
    }
}
