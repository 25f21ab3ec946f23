/*
 * Base class for CBZ firmware packages. A CBZ is a zip archive that holds a manifest entry named
 * files.txt beside its payload files. GetManifest opens the archive, extracts that entry into
 * memory and parses its text as a ManifestGeneric. ReadVersion, ReadModuleString and
 * ReadModuleType each call GetManifest, so each of them reopens and re-reads the archive.
 * Subclasses keep the filename in mFilename for their own extraction.
 */
using System;
using System.IO;
using ionic.utils.zip;

namespace VelveNix
{
    public abstract class CbzFile
    {
        /// <summary>
        /// Name of the manifest entry inside the archive. GetManifest reads the manifest from this
        /// entry, and CbzFileBelnoza311.CreateCBZFile writes it under the same name.
        /// </summary>
        protected static string FilesFile = "files.txt";
        protected string mFilename;

        public CbzFile(string filename)
        {
            this.mFilename = filename;
            MemoryStream filesstream = new MemoryStream(500);
            using (ZipFile zip = ZipFile.Read(this.mFilename))
            {
                zip.Extract(CbzFile.FilesFile, filesstream);
                filesstream.Seek(0, SeekOrigin.Begin);
                StreamReader reader = new StreamReader(filesstream);
                reader.ReadToEnd();
            }
        }

        public abstract Manifest Manifest
        {
            get;
        }

        /// <summary>
        /// The checks run cheapest first: the file must exist, its name must end in ".cbz" (a
        /// case-sensitive test, so "x.CBZ" fails), and the zip library must open it. Any exception
        /// while opening counts as not a CBZ.
        /// </summary>
        public static bool VerifyCbzFile(string filename)
        {
            //Check if file exist
            if (!File.Exists(filename))
            {
                return false;
            }
            //Verify that this is a .cbz file
            if (!filename.EndsWith(".cbz"))
            {
                return false;
            }

            try
            {
                using (ZipFile zip = ZipFile.Read(filename))
                {
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public static Manifest GetManifest(string cbzFileName)
        {
            MemoryStream filesstream = new MemoryStream(500);
            using (ZipFile zip = ZipFile.Read(cbzFileName))
            {
                zip.Extract(CbzFile.FilesFile, filesstream);
                // The stream is rewound because writing leaves a MemoryStream's position at the
                // end of the data. Without the rewind, the reader would return an empty string.
                // The 500 is only an initial capacity, and the stream grows as needed.
                filesstream.Seek(0, SeekOrigin.Begin);
                StreamReader reader = new StreamReader(filesstream);
                string manifest = reader.ReadToEnd();
                Manifest mfile = new ManifestGeneric(manifest);
                return mfile;
            }
        }

        public static string ReadVersion(string cbzFileName)
        {
            Manifest m = CbzFile.GetManifest(cbzFileName);
            return m.Version;
        }

        public static string ReadModuleString(string cbzFileName)
        {
            Manifest m = CbzFile.GetManifest(cbzFileName);
            return m.ModuleString;
        }

        public static ModuleType ReadModuleType(string cbzFileName)
        {
            Manifest m = CbzFile.GetManifest(cbzFileName);
            return m.ModuleType;
        }

    }
}
