/*
 * Gives typed access to three entries of a Manifest: each property passes its fixed tag string,
 * such as "bootloader:", to the inherited indexer and returns what that yields. Both constructors
 * defer to the base.
 */
using System;
using ionic.utils.zip;

namespace VelveNix.belnoza311
{
    public class ManifestBelnoza311 : Manifest
    {
        public static String TagBootloader = "bootloader:";
        public static String TagApplicationBin = "application_bin:";
        public static String TagBgwFirmware = "bgwfirmware:";

        public ManifestBelnoza311(string file) : base(file) { }
        public ManifestBelnoza311() : base() { }

        public string BootloaderFile
        {
            get { return this[TagBootloader]; }
        }

        public string ApplicationFile
        {
            get { return this[TagApplicationBin]; }
        }

        public string BgwFirmwareFile
        {
            get { return this[TagBgwFirmware]; }
        }
    }
}
