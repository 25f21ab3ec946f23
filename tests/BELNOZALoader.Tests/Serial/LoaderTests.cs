/*
 * Tests that drive the BELNOZA311 and Sytaren firmware loaders over a serial port against a
 * StandIn module, then compare what the module reports receiving with the images packed into the
 * package. Most tests build images and a cbz package in a temp directory, set up a LoadRun, and
 * run the load through Go. They then call module.Finish and check both the loader's events and the
 * module's report. Finish has to come before Load, Numbers or Memory, because those read the
 * report it parses. Failure tests check the exact FAILED status messages, and that
 * FirmwareDownloadStop still fired.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using SerialLib;
using VelveNix;
using VelveNix.belnoza311;
using VelveNix.sytaren;
using Xunit;

namespace BELNOZALoader.Tests {
    public class LoaderTests {
        /// <summary>
        /// Builds the boot, application and radio images and packs them into fw.cbz with version
        /// "3.4", the version the final status must name. It returns the package path and hands the
        /// image bytes back through the out parameters.
        /// </summary>
        private static string BelnozaPackage(string dir, out byte[] boot, out byte[] app, out byte[] bgw) {
            string b, a, f;
            boot = Files.Image(dir, "boot.bin", 1500, 1, out b);
            app = Files.Image(dir, "app.bin", 5000, 2, out a);
            bgw = Files.Image(dir, "radio.bgw", 3000, 3, out f);
            string cbz = Path.Combine(dir, "fw.cbz");
            Assert.True(CbzFileBelnoza311.CreateCBZFile(cbz, b, a, f, "3.4"));
            return cbz;
        }

        /// <summary>
        /// Checks shared by every successful BELNOZA load. Report keys are load addresses in hex,
        /// so the radio image is read from 0x80000000 and the application from 0. Only the image's
        /// own length of each load is compared, so any bytes received past it are not checked.
        /// </summary>
        private static void AssertBelnozaImagesLoaded(StandIn module, byte[] app, byte[] bgw, LoadRun run) {
            Assert.Empty(run.Failures);
            Assert.Equal(bgw, module.Load("80000000").Take(bgw.Length));
            Assert.Equal(app, module.Load("0").Take(app.Length));
            // The last boot the module recorded is at address 0, where the application was
            // written.
            Assert.Equal(0, module.Numbers("booted").Last());
            Assert.Equal("Firmware download complete! Version: 3.4", run.Statuses.Last());
            Assert.True(run.Synchronizing);
            Assert.True(run.Stopped);
            // Progress sums every FirmwareDownloading step, so it can exceed the images' total but
            // must at least cover both images.
            Assert.True(run.Progress >= app.Length + bgw.Length);
            // Read from the loader's settings after the run, since LoadRun gives the loader
            // settings built from the port name alone.
            Assert.Equal(Handshake.RequestToSend, run.Loader.SerialSettings.Handshake);
        }

        [Fact]
        public void BelnozaNormalModeLoadsBootloaderRadioFirmwareAndApplication() {
            string dir = Files.TempDir();
            byte[] boot, app, bgw;
            string cbz = BelnozaPackage(dir, out boot, out app, out bgw);
            using (StandIn module = new StandIn("belnoza", "at")) {
                // A rescue load that finds no module in rescue mode lets go of the port.
                LoadRun rescue = new LoadRun(new FirmwareLoaderBelnoza311(), cbz, module.PortName, LoadingMode.RESCUE, false, true);
                // LoadFirmware(null) makes the loader read the package named by CbzFileName.
                rescue.Go(() => rescue.Loader.LoadFirmware(null));
                // The module sits in "at" state, so the rescue load yields exactly one failure,
                // and the same port then serves the next run.
                Assert.Equal(new[] { "Failed. Please put the module in rescue mode!" }, rescue.Failures);

                LoadRun run = new LoadRun(new FirmwareLoaderBelnoza311(), cbz, module.PortName, LoadingMode.NORMAL, true, true);
                run.Go(() => run.Loader.LoadFirmware(null));
                // The module's report exists only after Finish, so the load must end before any
                // report check.
                module.Finish();

                Assert.Empty(run.Failures);
                Assert.Equal(boot, module.Load("bootloader").Take(boot.Length));
                AssertBelnozaImagesLoaded(module, app, bgw, run);
                // Erase is on for this run (fifth LoadRun argument), and the first entry of
                // "erased" holds 0x80000000 and 0x80000.
                Assert.Equal(new long[] { 0x80000000, 0x80000 }, module.Report.GetProperty("erased")[0].EnumerateArray().Select(e => e.GetInt64()));
                // Maximize is on, and the module saw exactly one baud change, to 460800.
                Assert.Equal(new long[] { 460800 }, module.Numbers("bauds"));
                // In normal mode all three images count toward the announced size: Total is boot
                // plus application plus radio.
                Assert.Equal(boot.Length + app.Length + bgw.Length, run.Total);
            }
        }
        [Fact]
        public void BelnozaRescueModeSendsTheBootloaderByIspThenLoadsTheImages() {
            string dir = Files.TempDir();
            byte[] boot, app, bgw;
            string cbz = BelnozaPackage(dir, out boot, out app, out bgw);
            // The module starts in "lpc" state rather than "at", so only a rescue load can reach
            // it.
            using (StandIn module = new StandIn("belnoza", "lpc")) {
                LoadRun run = new LoadRun(new FirmwareLoaderBelnoza311(), cbz, module.PortName, LoadingMode.RESCUE, false, true);
                run.Go(() => run.Loader.LoadFirmware(null));
                module.Finish();

                Assert.Empty(run.Failures);
                // The ISP writes the image from offset 512 to 0x40000500, then its first 288 bytes
                // to 0x40000000, and starts it there.
                Assert.Equal(boot.Skip(512), module.Load("40000500"));
                Assert.Equal(boot.Take(288), module.Load("40000000"));
                // The first boot is at the ISP start address, and AssertBelnozaImagesLoaded then
                // expects the last boot at 0.
                Assert.Equal(0x40000000, module.Numbers("booted").First());
                AssertBelnozaImagesLoaded(module, app, bgw, run);
                Assert.Contains(module.PortName + " Synchronized!", run.Statuses);
            }
        }

        [Theory]
        [InlineData("at", LoadingMode.NORMAL)]
        [InlineData("bootloader", LoadingMode.RESCUE)]
        public void SytarenNormalAndRescueModeLoadTheApplication(string state, LoadingMode mode) {
            string dir = Files.TempDir();
            string path;
            byte[] app = Files.Image(dir, "app.bin", 4000, 5, out path);
            string cbz = Path.Combine(dir, "fw.cbz");
            // Only the application path is given; every other image slot is null.
            Assert.True(CbzFileSytaren.CreateCBZFile(cbz, null, path, null, null, null, null, "2.0"));
            using (StandIn module = new StandIn("sytaren", state)) {
                LoadRun run = new LoadRun(new FirmwareLoaderSytaren(), cbz, module.PortName, mode, true, true);
                run.Go(() => run.Loader.LoadFirmware(null));
                // Checked between the two loads, on the settings the first load left behind.
                Assert.Equal(Handshake.RequestToSend, run.Loader.SerialSettings.Handshake);
                // The same loader loads the whole package again, now from the running firmware.
                run.Loader.LoadMode = LoadingMode.NORMAL;
                run.Go(() => run.Loader.LoadFirmware(null));
                module.Finish();

                Assert.Empty(run.Failures);
                Assert.Equal(app, module.Load("8008000").Take(app.Length));
                // One boot and one baud change per load, so each appears twice.
                Assert.Equal(new long[] { 0x08008000, 0x08008000 }, module.Numbers("booted"));
                Assert.Equal(new long[] { 460800, 460800 }, module.Numbers("bauds"));
                Assert.Equal(4, module.Report.GetProperty("erased").GetArrayLength());
                Assert.Equal("Finished.", run.Statuses.Last());
                // Total comes from the latest FirmwareDownloadStart, and only the application
                // counts toward it.
                Assert.Equal(app.Length, run.Total);
                Assert.True(run.Progress >= app.Length);
                Assert.True(run.Stopped);
            }
        }

        [Fact]
        public void SytarenProductionModeWritesAndProtectsBootloaderAndFactorySettings() {
            string dir = Files.TempDir();
            string bootPath, factoryPath, appPath;
            byte[] boot = Files.Image(dir, "boot.bin", 0x1100, 6, out bootPath);
            // The bootloader names where the force-boot magic goes, at 0x08000fec.
            BitConverter.GetBytes(0x20000100).CopyTo(boot, 0xfec);
            // Files.Image has already written the file, so the patched bytes must be written again
            // before packing.
            File.WriteAllBytes(bootPath, boot);
            byte[] factory = Files.Image(dir, "factory.bin", 600, 7, out factoryPath);
            byte[] app = Files.Image(dir, "app.bin", 1000, 8, out appPath);
            string cbz = Path.Combine(dir, "fw.cbz");
            Assert.True(CbzFileSytaren.CreateCBZFile(cbz, bootPath, appPath, null, null, null, factoryPath, "2.0"));
            using (StandIn module = new StandIn("sytaren", "stm32")) {
                LoadRun run = new LoadRun(new FirmwareLoaderSytaren(), cbz, module.PortName, LoadingMode.PRODUCTION, false, false);
                run.Go(() => run.Loader.LoadFirmware(null));
                module.Finish();

                Assert.Empty(run.Failures);
                Assert.Equal(boot, module.Memory(0x08000000, boot.Length));
                Assert.Equal(factory, module.Memory(0x08004000, factory.Length));
                Assert.Equal(new byte[] { 0x7a, 0xe7, 0x0b, 0xfd }, module.Memory(0x20000100, 4));
                // The module recorded protection of numbers 0 through 7, one unprotect, and
                // sixteen erase records.
                Assert.Equal(new long[] { 0, 1, 2, 3, 4, 5, 6, 7 }, module.Numbers("protected"));
                Assert.Equal(1, module.Report.GetProperty("unprotected").GetInt32());
                Assert.Equal(16, module.Report.GetProperty("erased").GetArrayLength());
                // The bootloader is started first, then the application.
                Assert.Equal(new long[] { 0x08000000, 0x08008000 }, module.Numbers("booted"));
                Assert.Equal(app, module.Load("8008000").Take(app.Length));
                Assert.Equal(boot.Length + factory.Length + app.Length, run.Total);
                Assert.True(run.Progress >= boot.Length + factory.Length + app.Length);
                Assert.Equal("Finished.", run.Statuses.Last());
            }
        }

        [Fact]
        public void DumpingTheSpiFlashWritesTheModulesFlashToTheDumpFile() {
            string dir = Files.TempDir();
            string flashPath, bootPath;
            byte[] flash = Files.Image(dir, "flash.bin", 0x80000, 9, out flashPath);
            byte[] boot = Files.Image(dir, "boot.bin", 900, 10, out bootPath);
            using (StandIn module = new StandIn("belnoza", "at", "--flash", flashPath)) {
                FirmwareLoaderBelnoza311 fwl = new FirmwareLoaderBelnoza311();
                fwl.DumpSPIFlash = true;
                LoadRun run = new LoadRun(fwl, null, module.PortName, LoadingMode.NORMAL, false, false);
                MemoryStream dump = new MemoryStream();
                run.Go(() => fwl.LoadFirmware(new MemoryStream(boot), dump));

                Assert.Empty(run.Failures);
                Assert.Contains("Dumping memory!", run.Statuses);
                Assert.Equal(flash, dump.ToArray());
                // The announced size covers the boot image sent plus the 0x80000 bytes read back.
                Assert.Equal(boot.Length + 0x80000, run.Total);

                // With no dump stream to write to, a load skips the dump and starts the application.
                byte[] app, bgw;
                // The same loader, with DumpSPIFlash still set, now gets a full package.
                fwl.CbzFileName = BelnozaPackage(dir, out boot, out app, out bgw);
                run.Go(() => run.Loader.LoadFirmware(null));
                module.Finish();
                AssertBelnozaImagesLoaded(module, app, bgw, run);
            }
        }

        [Fact]
        public void APortThatCannotBeOpenedFails() {
            // The bogus port fails before anything is sent, and this path goes through the
            // three-argument LoadFirmware.
            LoadRun run = new LoadRun(new FirmwareLoaderBelnoza311(), null, "/dev/no-such-port", LoadingMode.NORMAL, false, true);
            run.Go(() => ((FirmwareLoaderBelnoza311)run.Loader).LoadFirmware(new MemoryStream(new byte[10]), null, null));
            Assert.Equal(new[] { "Failed. Could not open /dev/no-such-port" }, run.Failures);
            Assert.True(run.Stopped);
        }

        [Fact]
        public void AModuleThatNeverAnswersAtModeFails() {
            string dir = Files.TempDir();
            string path;
            Files.Image(dir, "app.bin", 100, 11, out path);
            string cbz = Path.Combine(dir, "fw.cbz");
            Assert.True(CbzFileSytaren.CreateCBZFile(cbz, null, path, null, null, null, null, "2.0"));
            using (StandIn module = new StandIn("sytaren", "off")) {
                LoadRun run = new LoadRun(new FirmwareLoaderSytaren(), cbz, module.PortName, LoadingMode.NORMAL, false, true);
                run.Go(() => run.Loader.LoadFirmware(null));
                Assert.Equal(new[] { "Could not enter AT-mode." }, run.Failures);
                Assert.True(run.Stopped);
            }
        }

        [Fact]
        public void AnEraseTheModuleRefusesStopsTheLoad() {
            string dir = Files.TempDir();
            byte[] boot, app, bgw;
            string cbz = BelnozaPackage(dir, out boot, out app, out bgw);
            // The module is told its flash size is 0x40000, and with erase on it refuses the
            // erase.
            using (StandIn module = new StandIn("belnoza", "at", "--flash-size", "0x40000")) {
                LoadRun run = new LoadRun(new FirmwareLoaderBelnoza311(), cbz, module.PortName, LoadingMode.NORMAL, true, true);
                run.Go(() => run.Loader.LoadFirmware(null));
                module.Finish();

                Assert.Equal(new[] { "Failed to erase flash memory. Stopping..." }, run.Failures);
                // No load at address 0 was recorded, so the application was never sent after the
                // refused erase.
                Assert.False(module.Report.GetProperty("loads").TryGetProperty("0", out _));
                Assert.True(run.Stopped);
            }
        }

        [Fact]
        public void ALoadWithoutAPackageFails() {
            // The named package file does not exist, and the expected failure is "No cbz file
            // set.".
            LoadRun run = new LoadRun(new FirmwareLoaderSytaren(), "/no/such/file.cbz", "/dev/no-such-port", LoadingMode.NORMAL, false, true);
            run.Go(() => run.Loader.LoadFirmware(null));
            Assert.Equal(new[] { "No cbz file set." }, run.Failures);
            Assert.True(run.Stopped);

            // A BELNOZA311g package that lacks its images fails the load, by either entry point.
            string cbz = Files.ManifestOnlyPackage(Files.TempDir(), "plain.cbz", "version:1\r\n");
            LoadRun belnoza = new LoadRun(new FirmwareLoaderBelnoza311(), cbz, "/dev/no-such-port", LoadingMode.NORMAL, false, true);
            belnoza.Go(() => belnoza.Loader.LoadFirmware(null));
            belnoza.Go(() => ((FirmwareLoaderBelnoza311)belnoza.Loader).LoadFirmware());
            // One failure per Go call, one for each entry point, and both start with "Failed. No
            // entry".
            Assert.Equal(2, belnoza.Failures.Count(f => f.StartsWith("Failed. No entry")));
            Assert.True(belnoza.Stopped);
        }

        [Theory]
        [InlineData("at", LoadingMode.NORMAL, "bootloader", "Failed. Restart module and try again.")]
        [InlineData("at", LoadingMode.NORMAL, "0", "Failed. Restart module and try again.")]
        [InlineData("lpc", LoadingMode.RESCUE, "K", "Failed. Could not get data from module (bootcode)")]
        [InlineData("lpc", LoadingMode.RESCUE, "40000500", "Failed. Could not send bootloader to module!")]
        public void AGarbledTransferOrAnUnansweredRequestFailsTheBelnozaLoad(string state, LoadingMode mode, string refused, string failure) {
            string dir = Files.TempDir();
            byte[] boot, app, bgw;
            string cbz = BelnozaPackage(dir, out boot, out app, out bgw);
            using (StandIn module = new StandIn("belnoza", state, "--refuse", refused)) {
                LoadRun run = new LoadRun(new FirmwareLoaderBelnoza311(), cbz, module.PortName, mode, false, false);
                run.Go(() => run.Loader.LoadFirmware(null));
                Assert.Equal(new[] { failure }, run.Failures);
                Assert.True(run.Stopped);
            }
        }

        [Fact]
        public void TheBootloaderTakesAnImageRightAfterABaudRateChangeOnThePortItsSettingsName() {
            byte[] app = new byte[300];
            new Random(12).NextBytes(app);
            using (StandIn module = new StandIn("sytaren", "bootloader"))
            using (SmartSerialPort port = new SmartSerialPort()) {
                // Set before Open, in milliseconds.
                port.ReadTimeout = 3000;
                port.Open(new SerialSettings(module.PortName));
                Bootloader bootloader = new Bootloader(port);
                Assert.True(bootloader.SetBaudrate(115200));
                Assert.True(bootloader.WriteToMemory(new MemoryStream(app), 0x08008000));
                // The port is closed before Finish, so the module ends with no transfer still
                // open.
                port.Close();
                module.Finish();
                Assert.Equal(app, module.Load("8008000").Take(app.Length));
            }
        }
    }
}
