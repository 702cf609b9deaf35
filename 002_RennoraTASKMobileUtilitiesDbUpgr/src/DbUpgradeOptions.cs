/*
 * Names the options that can switch parts of a database upgrade on or off.
 */
namespace Rennora.TASKMobile.Utilities.DbUpgradeTools
{
	public enum DbUpgradeOptions
	{
		PreserveCustomIndexes,
		IgnoreDifferencesOnlyInTarget,
		SkipPreScripts,
		SkipPostScripts,
		AllowDataDeletions
	}
}
