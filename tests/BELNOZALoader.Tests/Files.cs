using System;
using System.IO;
using System.IO.Compression;
using Xunit;

// The package makers work in the current directory and the program keeps one settings file, so
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BELNOZALoader.Tests {
    static class Files {
        /// <summary>
        /// A fresh folder made the current directory, where the package makers put their copies.
        /// </summary>
        public static string TempDir() {
            string dir = Path.Combine(Path.GetTempPath(), "cbztest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            return dir;
        }

        /// <summary>
        /// An image of random bytes, in a folder of its own below dir: a package maker copies its
        /// inputs into the current directory.
        /// </summary>
        public static byte[] Image(string dir, string name, int size, int seed, out string path) {
            byte[] data = new byte[size];
            new Random(seed).NextBytes(data);
            path = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "images")).FullName, name);
            File.WriteAllBytes(path, data);
            return data;
        }

        public static string WriteFile(string dir, string name, int size, int seed) {
            string path;
            Image(dir, name, size, seed, out path);
            return path;
        }

        public static string ManifestOnlyPackage(string dir, string name, string manifest) {
            string path = Path.Combine(dir, name);
            using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            using (StreamWriter w = new StreamWriter(zip.CreateEntry("files.txt").Open())) {
                w.Write(manifest);
            }
            return path;
        }
    }
}
