using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace VelveNix
{
    /*
     * This is base class for all others that will handle SPA manifest file.
     * It provides basic functionality.
     * Classes derivated from this will decide which exactly will manifest contain, what field user can modify.
     * In first version (and this one too), manifest files are just .ini (key-value) files, basically just plain storage
     * for pair string, with each pair separated on new line.
     * Next versions could need a different type of manifest (an XML, for example), which will only require new class,
     * Manifest base class itself and other manifests (BELNOZA311g, SYTAREN ...) wont need any changing
     */
    public abstract class Manifest
    {
        public static string BELNOZA311Name = "BELNOZA311g";
        public static string OWS451Name = "SYTAREN";
        public static string UnknownModuleName = "Unknown module";

        public static string TagVersion = "version:";
        public static string TagModule = "module:";

        public static string UnknownVersion = "Unknown version";

        /// <summary>
        /// This holds the manifest text itself, which the indexer searches and edits.
        /// </summary>
        protected string mManifestFile;

        public Manifest(string file)
        {
            mManifestFile = file;
        }

        //this constructor is to be called only from child classes
        public Manifest()
        {
            mManifestFile = "";
        }
        public string ManifestFile
        {
            get
            {
                return mManifestFile;
            }
        }
        public override string ToString()
        {
            return mManifestFile;
        }

        public string this[string tag]
        {
            get
            {
                // Multiline lets ^ match at the start of any line. The lazy group stops at the
                // first CR, LF or end of text, so "version:1.2\r\nmodule:SYTAREN" gives "1.2" for
                // "version:". A missing tag and an empty value both return "".
                string pattern = "^" + tag + "(.*?)([\\r\\n]|$)";
                Regex reg = new Regex(pattern, RegexOptions.Multiline | RegexOptions.Compiled);
                Match match = reg.Match(mManifestFile);
                if (match.Success)
                    return match.Groups[1].Value;
                else return "";
            }
            set
            {
                string pattern = "^" + tag + "(.*?)([\\r\\n]|$)";
                Regex reg = new Regex(pattern, RegexOptions.Multiline | RegexOptions.Compiled);
                Match match = reg.Match(mManifestFile);
                if (match.Success)
                {
                    // The old entry is cut out along with the one line-break character it matched.
                    // The new entry is then appended, so an edited tag always moves to the end of
                    // the text.
                    mManifestFile = mManifestFile.Remove(match.Index, match.Length);
                }

                // A null value is stored as an empty entry, which the getter reads back as "".
                if (value == null)
                    value = "";

                // The new entry starts a line of its own.
                if (mManifestFile.Length > 0 && !mManifestFile.EndsWith("\n"))
                    mManifestFile += "\r\n";

                mManifestFile += String.Format("{0}{1}" + "\r\n", tag, value);
            }
        }

        //These three properties are the part in common with all derived classes
        public string Version
        {
            get
            {
                // A missing tag and an empty value both report UnknownVersion.
                string ver = this[TagVersion];
                if (ver == "")
                    ver = UnknownVersion;
                return ver;
            }
        }
        public ModuleType ModuleType
        {
            get
            {
                string moduleString = this.ModuleString;
                // This must follow the same defaulting as ModuleString, so that both report the
                // same module.
                if (moduleString.Equals(BELNOZA311Name) || moduleString.Equals(""))
                    return ModuleType.BELNOZA311G;
                if (moduleString.Equals(OWS451Name) )
                    return ModuleType.SYTAREN;

                return ModuleType.UNKNOWN;
            }
        }

        public string ModuleString
        {
            get
            {
                // A missing or empty module entry counts as BELNOZA311g. Any other text maps to
                // UnknownModuleName.
                String module = this[TagModule];
                if (module.Equals(BELNOZA311Name) || module.Equals(""))
                    return BELNOZA311Name;
                if (module.Equals(OWS451Name) )
                    return OWS451Name;
                else return UnknownModuleName;
            }
        }
    }

    public class ManifestGeneric : Manifest
    {
        public ManifestGeneric(string file)
            : base(file)
        {
        }
    }
}
