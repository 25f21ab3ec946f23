/*
 * Represents a belnoza311 CBZ: a zip holding a bootloader, an application binary and a bgw
 * firmware image, plus the files.txt manifest that names them. The constructor lets the base class
 * open the archive, then parses the manifest through CbzFile.GetManifest. It extracts each named
 * payload into an in-memory stream, exposed as a BufferedStream for FirmwareLoaderBelnoza311.
 * CreateCBZFile works the other way round. It stages the three inputs and a freshly written
 * files.txt in the working directory under bare names, zips them, then removes what it staged.
 */
using System;
using System.IO;
using ionic.utils.zip;

namespace VelveNix.belnoza311
{
    public class CbzFileBelnoza311 : CbzFile
    {

        private ManifestBelnoza311 mManifest;
        private BufferedStream bootloader;
        private BufferedStream application_bin; //!< \brief stream of application.bin file
        private BufferedStream bgwfirmware;     //!< \brief stream of bgwfirmware.bgw file


        public BufferedStream Bootloader
        {
            get { 
                return this.bootloader;
            }
        }

        public BufferedStream ApplicationBin
        {
            get
            {
                return this.application_bin;
            }
        }

        public BufferedStream BGWFirmware
        {
            get
            {
                return this.bgwfirmware;
            }
        }

        public override Manifest Manifest
        {
            get { 
                return this.mManifest;
            }
        }

        public CbzFileBelnoza311(string filename)
            : base(filename)
        {
            // The manifest text comes from the base-class parser and is re-wrapped as
            // ManifestBelnoza311, so the three payload entry names can be read from it.
            mManifest = new ManifestBelnoza311(CbzFile.GetManifest(filename).ManifestFile);

            // These are only initial capacities; a MemoryStream grows past them when an entry is
            // larger.
            MemoryStream bootstream = new MemoryStream(9000);
            MemoryStream applicationstream = new MemoryStream(122880);
            MemoryStream bgwfirmwarestream = new MemoryStream(225280);

            using (ZipFile zip = ZipFile.Read(this.mFilename))
            {

                /* Read the bootloader stream */
                zip.Extract(mManifest.BootloaderFile, bootstream);
                // Each stream is rewound after extraction so that readers start at byte 0 instead
                // of at the end of the written data.
                bootstream.Seek(0, SeekOrigin.Begin);
                bootloader = new BufferedStream(bootstream);

                /* Read the application stream */
                zip.Extract(mManifest.ApplicationFile, applicationstream);
                applicationstream.Seek(0, SeekOrigin.Begin);
                application_bin = new BufferedStream(applicationstream);

                /* Read the bgwfirmware stream */
                zip.Extract(mManifest.BgwFirmwareFile, bgwfirmwarestream);
                bgwfirmwarestream.Seek(0, SeekOrigin.Begin);
                bgwfirmware = new BufferedStream(bgwfirmwarestream);

                zip.Dispose();
            }

        }

        /// <summary>
        /// Make an BELNOZA311 CBZ file
        /// </summary>
        public static bool CreateCBZFile(string filename, string bootloaderFile, string applicationBinFile, string firmwareFile)
        {
            // Without a version argument, the manifest records Manifest.UnknownVersion.
            return CreateCBZFile(filename, bootloaderFile, applicationBinFile, firmwareFile, Manifest.UnknownVersion);
        }

        public static bool CreateCBZFile(string filename, string bootloaderFile, string applicationBinFile, string firmwareFile, string version)
        {

            // Returns false before touching any file if any of the three inputs is missing.
            if (!File.Exists(bootloaderFile) ||
                !File.Exists(applicationBinFile) ||
                !File.Exists(firmwareFile))
            {
                return false;
            }

            // An existing output file is replaced. If deleting it fails, the method returns false
            // instead of throwing.
            try
            {
                if (File.Exists(filename))
                {
                   File.Delete(filename);
                }
            }
            catch (Exception)
            {
                return false;
            }

            // An input that already sits in the working directory is taken by its bare name, as if
            // given so: it is used in place, not copied onto itself, and kept.
            if (Path.GetFullPath(bootloaderFile) == Path.GetFullPath(Path.GetFileName(bootloaderFile)))
                bootloaderFile = Path.GetFileName(bootloaderFile);
            if (Path.GetFullPath(applicationBinFile) == Path.GetFullPath(Path.GetFileName(applicationBinFile)))
                applicationBinFile = Path.GetFileName(applicationBinFile);
            if (Path.GetFullPath(firmwareFile) == Path.GetFullPath(Path.GetFileName(firmwareFile)))
                firmwareFile = Path.GetFileName(firmwareFile);

            // From here on exceptions are not caught. A failed copy, zip write or delete reaches
            // the caller instead of producing a false result.
            using (ZipFile zip = new ZipFile(filename))
            {
                string nBootloaderFilename, nApplicationFilename, nFirmwareFilename;

                //Prepare files for the CBZ
                if(Path.GetDirectoryName(bootloaderFile) != string.Empty)
                {
                    // An input given with a directory is copied into the working directory under
                    // its bare name, so its zip entry carries no path. File.Copy without the
                    // overwrite flag throws if a file of that name already exists there.
                    nBootloaderFilename = Path.GetFileName(bootloaderFile);
                    File.Copy(bootloaderFile, nBootloaderFilename);
                }
                else
                {
                    nBootloaderFilename = bootloaderFile;
                }
                if (Path.GetDirectoryName(applicationBinFile) != string.Empty)
                {
                    nApplicationFilename = Path.GetFileName(applicationBinFile);
                    File.Copy(applicationBinFile, nApplicationFilename);
                    }
                else
                {
                    nApplicationFilename = applicationBinFile;
                }
                if (Path.GetDirectoryName(firmwareFile) != string.Empty)
                {
                    nFirmwareFilename = Path.GetFileName(firmwareFile);
                    File.Copy(firmwareFile, nFirmwareFilename);
                }
                else
                {
                    nFirmwareFilename = firmwareFile;
                }
               

                //Prepare manifest
                ManifestBelnoza311 manifest = new ManifestBelnoza311();

                // The names stored here must match the names added to the zip below. The
                // constructor extracts each payload by the name it reads back from files.txt.
                manifest[Manifest.TagModule] = Manifest.BELNOZA311Name;
                manifest[Manifest.TagVersion] = version;
                manifest[ManifestBelnoza311.TagBootloader] = nBootloaderFilename;
                manifest[ManifestBelnoza311.TagApplicationBin] = nApplicationFilename;
                manifest[ManifestBelnoza311.TagBgwFirmware] = nFirmwareFilename;

                //Write the manifest file
                using (StreamWriter sw = File.CreateText(CbzFile.FilesFile))
                {
                    sw.WriteLine(manifest.ToString());
                    sw.Close();
                }


                zip.AddFile(nBootloaderFilename);
                zip.AddFile(nApplicationFilename);
                zip.AddFile(nFirmwareFilename);
                zip.AddFile(CbzFile.FilesFile);

                zip.Save();

                // Only the copies are deleted. Inputs given as bare names were used in place and
                // stay.
                if (nBootloaderFilename != bootloaderFile) File.Delete(nBootloaderFilename);
                if (nApplicationFilename != applicationBinFile) File.Delete(nApplicationFilename);
                if (nFirmwareFilename != firmwareFile) File.Delete(nFirmwareFilename);
                File.Delete(CbzFile.FilesFile);
            }
            return true;
        }
    }
}
