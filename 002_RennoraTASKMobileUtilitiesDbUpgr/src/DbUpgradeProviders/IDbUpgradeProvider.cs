/*
 * Contract for an upgrade provider: run the upgrade, run script files, report status and name its
 * file extension.
 */
using System;
using System.Collections.Generic;

namespace Rennora.TASKMobile.Utilities.DbUpgradeTools.DbUpgradeProviders
{
	public interface IDbUpgradeProvider
	{
		event EventHandler<UpgradeStatusEventArgs> Status;

		bool Execute();

		void ExecuteScripts(List<string> scriptFiles);

		string SourceFileExtension { get; }
	}
}
