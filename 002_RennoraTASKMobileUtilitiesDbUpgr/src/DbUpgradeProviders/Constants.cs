namespace Rennora.TASKMobile.Utilities.DbUpgradeTools.DbUpgradeProviders
{
	public static class Constants
	{
		public const string RedGateSnapshotExtension = ".snp";
		/// <summary>
		/// File extension of DAC package snapshots.
		/// </summary>
		public const string DacPacSnapshotExtension = ".dacpac";

		//This is the same format as Windows operating systems so fits into TimeZoneInfo.FindSystemTimeZoneById(TimeZone) method
		public const string DefaultLocalDateFuncTimeZone = "GMT Standard Time";
	}
}
