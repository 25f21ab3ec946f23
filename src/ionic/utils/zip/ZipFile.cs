using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace ionic.utils.zip
{
	/// <summary>
	/// A zip archive, built on System.IO.Compression. A new archive collects file names with
	/// AddFile and writes them on Save; Read opens an existing archive for Extract. Relative names,
	/// the archive's own included, are resolved against the current directory when Save runs.
	/// </summary>
	public class ZipFile : IDisposable
	{
		private string mName;
		private List<string> mFiles = new List<string>();
		private ZipArchive mArchive;

		public ZipFile(string name)
		{
			mName = name;
		}

		/// <summary>
		/// Throws when the file is missing or is not a zip archive.
		/// </summary>
		public static ZipFile Read(string name)
		{
			ZipFile zip = new ZipFile(name);
			FileStream fs = File.OpenRead(name);
			try
			{
				zip.mArchive = new ZipArchive(fs, ZipArchiveMode.Read);
			}
			catch (Exception)
			{
				fs.Dispose();
				throw;
			}
			return zip;
		}

		public void Extract(string entryName, Stream output)
		{
			ZipArchiveEntry entry = mArchive.GetEntry(entryName);
			if (entry == null)
			{
				throw new FileNotFoundException("No entry " + entryName + " in " + mName);
			}
			using (Stream input = entry.Open())
			{
				input.CopyTo(output);
			}
		}

		public void AddFile(string name)
		{
			mFiles.Add(name);
		}

		public void Save()
		{
			using (ZipArchive archive = new ZipArchive(File.Create(mName), ZipArchiveMode.Create))
			{
				foreach (string name in mFiles)
				{
					ZipArchiveEntry entry = archive.CreateEntry(name);
					using (Stream output = entry.Open())
					using (FileStream input = File.OpenRead(name))
					{
						input.CopyTo(output);
					}
				}
			}
		}

		public void Dispose()
		{
			if (mArchive != null)
			{
				mArchive.Dispose();
				mArchive = null;
			}
		}
	}
}
