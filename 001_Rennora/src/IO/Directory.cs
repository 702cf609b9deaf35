using System.IO;
using Rennora.Properties;

namespace Rennora.IO
{
	/// <summary>
	/// Shadows System.IO.Directory inside this namespace, so the framework type is named in full
	/// below.
	/// </summary>
	public static class Directory
	{
		/// <summary>
		/// Recursively copies a directory structure from one location to another 
		/// overwriting files that already exist in the target location.
		/// </summary>
		public static void Copy(string sourceDirName, string destinationDirName)
		{
			bool SourceDirExists = System.IO.Directory.Exists(sourceDirName);
			if (!SourceDirExists) {
				throw new DirectoryNotFoundException(
					string.Format(Resources.DirectoryNotFoundMessage,sourceDirName));
			}
			// Existing destination folders are reused; existing files are overwritten, and files
			// present only in the destination are left in place.
			if (!System.IO.Directory.Exists(destinationDirName)) {
				System.IO.Directory.CreateDirectory(destinationDirName);
			}
			string[] fileEntries = System.IO.Directory.GetFileSystemEntries(sourceDirName);
			foreach (string fileEntry in fileEntries)
			{
				if (System.IO.Directory.Exists(fileEntry)) {
					// Recurses into subfolders; copying a folder into its own subtree would
					// recurse without end.
					Directory.Copy(fileEntry, System.IO.Path.Combine(destinationDirName, System.IO.Path.GetFileName(fileEntry)));
				}
				else {
					File.Copy(fileEntry, 
						System.IO.Path.Combine(destinationDirName, System.IO.Path.GetFileName(fileEntry)),
						true);
				}
			}
		}

	}
}
