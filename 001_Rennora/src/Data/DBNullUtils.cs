using System;

namespace Rennora.Data
{
	/// <summary>
	/// Reads column values that may be null or DBNull.
	/// </summary>
	public static class DBNullUtils
	{
		/// <summary>
		/// Null and DBNull give an empty string.
		/// </summary>
		public static string ToString(object value)
		{
			return value == null || value is DBNull ? string.Empty : Convert.ToString(value);
		}

		/// <summary>
		/// Null and DBNull give 0.
		/// </summary>
		public static int ToInt32(object value)
		{
			return value == null || value is DBNull ? 0 : Convert.ToInt32(value);
		}
	}
}
