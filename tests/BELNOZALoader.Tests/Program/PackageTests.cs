/*
 * Builds packages with the two package makers from random image files, then reads them back
 * through CbzFile's static readers and the package classes, comparing each image byte for byte.
 * Every test works in a fresh current directory from Files.TempDir and checks what the makers
 * leave there. The last test covers a failing input, files that are not packages, a manifest with
 * no module line and an unknown module name.
 */
using System;
using System.IO;
using VelveNix;
using VelveNix.belnoza311;
using VelveNix.sytaren;
using Xunit;

namespace BELNOZALoader.Tests {
    public class PackageTests {
        /// <summary>
        /// Drains the stream from its current position to the end into a byte array for comparison;
        /// the stream is not closed.
        /// </summary>
        private static byte[] Bytes(Stream s) {
            MemoryStream m = new MemoryStream();
            s.CopyTo(m);
            return m.ToArray();
        }

        [Fact]
        public void ABelnozaPackageReadsBackItsManifestAndImages() {
            string dir = Files.TempDir();
            string boot = Files.WriteFile(dir, "boot.bin", 700, 1);
            string app = Files.WriteFile(dir, "app.bin", 5000, 2);
            string bgw = Files.WriteFile(dir, "radio.bgw", 3000, 3);
            string cbz = Path.Combine(dir, "fw.cbz");

            Assert.True(CbzFileBelnoza311.CreateCBZFile(cbz, boot, app, bgw, "3.4"));

            Assert.True(CbzFile.VerifyCbzFile(cbz));
            Assert.Equal("3.4", CbzFile.ReadVersion(cbz));
            Assert.Equal("BELNOZA311g", CbzFile.ReadModuleString(cbz));
            Assert.Equal(ModuleType.BELNOZA311G, CbzFile.ReadModuleType(cbz));
            CbzFileBelnoza311 package = new CbzFileBelnoza311(cbz);
            Assert.Equal("boot.bin", ((ManifestBelnoza311)package.Manifest).BootloaderFile);
            Assert.Equal(File.ReadAllBytes(boot), Bytes(package.Bootloader));
            Assert.Equal(File.ReadAllBytes(app), Bytes(package.ApplicationBin));
            Assert.Equal(File.ReadAllBytes(bgw), Bytes(package.BGWFirmware));
            // The copies and the manifest made in the current directory are gone.
            Assert.Equal(new[] { Path.Combine(dir, "fw.cbz") }, Directory.GetFiles(dir));
        }

        [Fact]
        public void ASytarenPackageReadsBackItsManifestAndImages() {
            string dir = Files.TempDir();
            string[] files = new string[6];
            for (int i = 0; i < 6; i++) {
                files[i] = Files.WriteFile(dir, "image" + i + ".bin", 1000 + 300 * i, i);
            }
            string cbz = Path.Combine(dir, "fw.cbz");

            Assert.True(CbzFileSytaren.CreateCBZFile(cbz, files[0], files[1], files[2], files[3], files[4], files[5], "5.6"));

            Assert.True(CbzFile.VerifyCbzFile(cbz));
            Assert.Equal("5.6", CbzFile.ReadVersion(cbz));
            Assert.Equal("SYTAREN", CbzFile.ReadModuleString(cbz));
            Assert.Equal(ModuleType.SYTAREN, CbzFile.ReadModuleType(cbz));
            CbzFileSytaren package = new CbzFileSytaren(cbz);
            Stream[] streams = { package.Bootloader, package.Application, package.Tadm, package.Taim,
                package.InstructionSet, package.FactorySettings };
            for (int i = 0; i < 6; i++) {
                Assert.Equal(File.ReadAllBytes(files[i]), Bytes(streams[i]));
            }
            // Image i holds 1000 + 300·i bytes, so the six add up to 6·1000 + 300·(0+1+2+3+4+5) =
            // 6000 + 4500 = 10500.
            Assert.Equal(6 * 1000 + 300 * 15, package.TotalFileSize);
            Assert.Equal(new[] { Path.Combine(dir, "fw.cbz") }, Directory.GetFiles(dir));
        }

        [Fact]
        public void BareNamedInputsSurviveTheBelnozaMaker() {
            string dir = Files.TempDir();
            // Inputs named without a folder already sit in the current directory, where the maker
            // puts its copies; the asserts show they remain afterwards with their bytes.
            File.WriteAllBytes("boot.bin", new byte[] { 1, 2, 3 });
            File.WriteAllBytes("app.bin", new byte[] { 4, 5 });
            File.WriteAllBytes("radio.bgw", new byte[] { 6 });

            // No version is passed here, so ReadVersion below gives Manifest.UnknownVersion.
            Assert.True(CbzFileBelnoza311.CreateCBZFile("fw.cbz", "boot.bin", "app.bin", "radio.bgw"));

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dir, "boot.bin")));
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(dir, "app.bin")));
            Assert.Equal(new byte[] { 6 }, File.ReadAllBytes(Path.Combine(dir, "radio.bgw")));
            Assert.Equal(new byte[] { 6 }, Bytes(new CbzFileBelnoza311(Path.Combine(dir, "fw.cbz")).BGWFirmware));
            Assert.Equal(Manifest.UnknownVersion, CbzFile.ReadVersion("fw.cbz"));

            // The same inputs named by their full paths are used in place too.
            Assert.True(CbzFileBelnoza311.CreateCBZFile("fw2.cbz", Path.Combine(dir, "boot.bin"),
                Path.Combine(dir, "app.bin"), Path.Combine(dir, "radio.bgw")));
            Assert.Equal(new byte[] { 1, 2, 3 }, Bytes(new CbzFileBelnoza311("fw2.cbz").Bootloader));
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(dir, "app.bin")));
        }

        [Fact]
        public void MissingInputsBadFilesAndTheModuleEntryAreHandled() {
            string dir = Files.TempDir();
            string boot = Files.WriteFile(dir, "boot.bin", 10, 1);
            // An application image that does not exist makes the maker return false and leave no
            // package file behind.
            Assert.False(CbzFileBelnoza311.CreateCBZFile(Path.Combine(dir, "fw.cbz"), boot,
                Path.Combine(dir, "missing.bin"), boot, "1"));
            Assert.False(File.Exists(Path.Combine(dir, "fw.cbz")));

            Assert.False(CbzFile.VerifyCbzFile(Path.Combine(dir, "missing.cbz")));
            Assert.False(CbzFile.VerifyCbzFile(Files.WriteFile(dir, "junk.cbz", 100, 2)));
            // The same manifest is rejected under a .zip name but accepted once renamed .cbz, so
            // the extension counts in the check; with no module line it reads as BELNOZA311G.
            string noModule = Files.ManifestOnlyPackage(dir, "plain.zip", "version:7\r\n");
            Assert.False(CbzFile.VerifyCbzFile(noModule));

            File.Move(noModule, Path.Combine(dir, "plain.cbz"));
            Assert.True(CbzFile.VerifyCbzFile(Path.Combine(dir, "plain.cbz")));
            Assert.Equal(ModuleType.BELNOZA311G, CbzFile.ReadModuleType(Path.Combine(dir, "plain.cbz")));
            Assert.Equal("BELNOZA311g", CbzFile.ReadModuleString(Path.Combine(dir, "plain.cbz")));

            // A module name that only starts like SYTAREN maps to UNKNOWN and UnknownModuleName,
            // while the version is still read.
            string other = Files.ManifestOnlyPackage(dir, "other.cbz", "module:SYTAREN2\r\nversion:7\r\n");
            Assert.Equal(ModuleType.UNKNOWN, CbzFile.ReadModuleType(other));
            Assert.Equal(Manifest.UnknownModuleName, CbzFile.ReadModuleString(other));
            Assert.Equal("7", CbzFile.ReadVersion(other));

            // A tag set on a manifest whose last line has no line break goes on a line of its own.
            Manifest edited = new ManifestGeneric("version:7");
            // The tag is set through the indexer; Version still reading 7 shows the added module
            // line did not run onto version:7, and the module now reads as SYTAREN.
            edited[Manifest.TagModule] = Manifest.OWS451Name;
            Assert.Equal("7", edited.Version);
            Assert.Equal(ModuleType.SYTAREN, edited.ModuleType);
        }
    }
}
