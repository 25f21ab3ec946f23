using System.Collections;
using System.Resources;
using System.Drawing.Printing;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO.Ports;
using SerialLib;

namespace VelveNix
{
	public enum LoadingMode {NORMAL = 0, RESCUE, PRODUCTION};
	/// <summary>
	/// UNKNOWN is int.MaxValue, which keeps it clear of the numbered module types.
	/// </summary>
	public enum ModuleType {BELNOZA311G = 0, SYTAREN = 1, UNKNOWN = int.MaxValue}
	public enum StatusMode {INFO = 0, FAILED = 1}
}

namespace BELNOZALoader {
using VelveNix;

	/// <summary>
	/// Commands and Captions are separate lists, so they are presumably read by matching index.
	/// </summary>
	struct CommandList {
		public ArrayList Commands;
		public ArrayList Captions;
	}

	struct FileType {
		public CommandList Commands;
		public string Extension;
		public string ProperName;
		public string FullName;
		public string ContentType;
		public string IconPath;
		public short IconIndex;
	}
}
