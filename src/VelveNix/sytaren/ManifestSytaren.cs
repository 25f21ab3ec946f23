/*
 * Reads named entries from a manifest file, either loaded from a path or empty, through the base
 * Manifest indexer. Each property passes one fixed tag to that indexer.
 */
namespace VelveNix.sytaren
{
  public class ManifestSytaren : Manifest
  {
    /// <summary>
    /// Each tag ends with a colon and is used unchanged as the lookup key by its matching property.
    /// </summary>
    public static string TagBootloader = "bootloader:";
    public static string TagApplication = "application:";
    public static string TagTadm = "tadm:";
    public static string TagTaim = "taim:";
    public static string TagInstructionSet = "instructionset:";
    public static string TagFactorySettings = "factorysettings:";

    public ManifestSytaren(string file)
      : base(file)
    {
    }

    public ManifestSytaren() : base() { }

    public string BootloaderFile
    {
      get { return this[TagBootloader]; }
    }

    public string ApplicationFile
    {
      get { return this[TagApplication]; }
    }

    public string Tadm
    {
      get { return this[TagTadm]; }
    }

    public string Taim
    {
      get { return this[TagTaim]; }
    }

    public string InstructionSet
    {
      get { return this[TagInstructionSet]; }
    }

    public string FactorySettings
    {
      get { return this[TagFactorySettings]; }
    }
  }
}
