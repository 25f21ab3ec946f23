/*
 * Builds a shell file-type association in memory and writes it to, checks for or deletes it from
 * the current user's registry class keys. Callers set the ending and names through the properties
 * and add caption and command pairs with AddCommand before calling Create. Exists and Remove use
 * only the ending and ProperName that are already set.
 */
using System.Collections;
using System.Resources;
using System.Drawing.Printing;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO.Ports;
using SerialLib;

namespace BELNOZALoader {
using VelveNix;

	/// <summary>
	/// Captions and Commands are parallel lists: the caption at index i names the shell verb whose
	/// command line is at the same index, and AddCommand keeps them in step.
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

	/// <summary>
	/// Registers a file ending with the shell in the current user's classes: the ending names
	/// ProperName, whose key holds FullName and one shell\caption\command key for each command.
	/// </summary>
	class FileAssociation {
		private FileType type;

		/// <summary>
		/// The lists start as null inside the struct, so they are made here; without this,
		/// AddCommand and Create would fail on null lists.
		/// </summary>
		public FileAssociation() {
			type.Commands.Commands = new ArrayList();
			type.Commands.Captions = new ArrayList();
		}

		public string Extension { get { return type.Extension; } set { type.Extension = value; } }
		public string ProperName { get { return type.ProperName; } set { type.ProperName = value; } }
		public string FullName { get { return type.FullName; } set { type.FullName = value; } }

		public void AddCommand(string caption, string command) {
			type.Commands.Captions.Add(caption);
			type.Commands.Commands.Add(command);
		}

		private static RegistryKey Classes() {
			// CreateSubKey opens the key for writing and makes it if absent, so Create and Remove
			// can write under it; each caller disposes of it.
			return Registry.CurrentUser.CreateSubKey(@"Software\Classes");
		}

		public bool Exists() {
			using (RegistryKey classes = Classes())
			using (RegistryKey ext = classes.OpenSubKey("." + type.Extension)) {
				// Only the ending's key is checked, so this can return true while the ProperName
				// key is missing.
				return ext != null;
			}
		}

		public void Create() {
			using (RegistryKey classes = Classes()) {
				using (RegistryKey ext = classes.CreateSubKey("." + type.Extension)) {
					ext.SetValue("", type.ProperName);
				}
				using (RegistryKey name = classes.CreateSubKey(type.ProperName)) {
					name.SetValue("", type.FullName);
					for (int i = 0; i < type.Commands.Captions.Count; i++) {
						// With the caption "Open", the key written is
						// ProperName\shell\Open\command, and its default value is the matching
						// command line.
						using (RegistryKey cmd = name.CreateSubKey(@"shell\" + type.Commands.Captions[i] + @"\command")) {
							cmd.SetValue("", type.Commands.Commands[i]);
						}
					}
				}
			}
		}

		public void Remove() {
			using (RegistryKey classes = Classes()) {
				// The false argument makes a missing key no error, so Remove on an association
				// that was never created does nothing.
				classes.DeleteSubKeyTree("." + type.Extension, false);
				classes.DeleteSubKeyTree(type.ProperName, false);
			}
		}
	}
}
