using System;

namespace Rennora.IO
{
	public static class PathUtils
	{
		/// <summary>
		/// The folder the program runs from, whatever the working directory.
		/// </summary>
		public static string CurrentDirectory
		{
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}
	}
}
