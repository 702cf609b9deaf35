/*
 * Contract for an optional database feature the upgrade can install. The attributes choose which
 * members become grid columns and set their headers. SetConnection must run before the querying
 * members are read.
 */
using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using System.ComponentModel;

namespace Rennora.TASKMobile.DbUpgrade.Features
{
    public interface IFeature
    {
        [DisplayName("Database")]
        string DatabaseType { get; }

        [DisplayName("Feature Name")]
        string Name { get; }

        [Browsable(false)]
        string Description { get; }

        [DisplayName("Space Required (Gb)")]
        double DiskSpaceRequired { get; }

        [Browsable(false)]
        bool IsInstalled { get; }

        [Browsable(false)]
        void SetConnection(Connection connection);
    }
}
