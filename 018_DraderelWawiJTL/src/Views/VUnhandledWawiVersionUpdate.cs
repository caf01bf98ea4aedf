/*
 * Reads version-installation rows from the draderel_vUnhandledWawiVersionUpdate view and marks
 * versions handled in draderel_tWawiVersionHistory. GetUnhandled returns the newest row and marks
 * every other version as handled. The newest version stays pending until a SetHandled call covers
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Utils;
using Draderel.Wawi.JTL.Procedures;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.Views
{
    public class VUnhandledWawiVersionUpdate : WawiTable
    {
        public VUnhandledWawiVersionUpdate() : base(typeof(Columns))
        {
        }

        public enum Columns
        {
            Version,
            InstallationDate,
        }

        public override string TableName => "draderel_vUnhandledWawiVersionUpdate";

        public string Version
        {
            get { return (string) this[(int) Columns.Version]; }
            set { this[(int) Columns.Version] = value; }
        }

        public DateTime InstallationDate
        {
            // A null installation date reads as the current time.
            get { return (DateTime?) this[(int) Columns.InstallationDate] ?? DateTime.Now; }
            set { this[(int) Columns.InstallationDate] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Version, "cVersion");
            RegisterColumn((int) Columns.InstallationDate, "dInstallationDate");
        }

        /// <summary>
        /// Rows come newest first. Example: rows 2.0 (newest), 1.9 and 2.0 mark 1.9 handled, leave
        /// both 2.0 rows pending and return the first one. A null or empty result returns null.
        /// </summary>
        public static VUnhandledWawiVersionUpdate GetUnhandled(DatabaseConnector wawi)
        {
            List<VUnhandledWawiVersionUpdate> vUnhandledWawiVersionUpdates = wawi.Select<VUnhandledWawiVersionUpdate>().OrderByDesc(Columns.InstallationDate).Execute();
            if (vUnhandledWawiVersionUpdates == null || vUnhandledWawiVersionUpdates.Count == 0)
            {
                return null;
            }
            if (vUnhandledWawiVersionUpdates.Count > 1)
            {
                foreach (VUnhandledWawiVersionUpdate vUnhandledWawiVersionUpdate in vUnhandledWawiVersionUpdates)
                {
                    if (!vUnhandledWawiVersionUpdate.Version.Equals(vUnhandledWawiVersionUpdates[0].Version))
                    {
                        SetHandled(wawi, vUnhandledWawiVersionUpdate.Version);
                    }
                }
            }
            return vUnhandledWawiVersionUpdates[0];
        }

        public static void SetHandled(DatabaseConnector wawi)
        {
            // Sets bHandled on every history row, whatever its version.
            ExceptionUtils.DoCatched(() => wawi.Execute($"UPDATE draderel_tWawiVersionHistory SET draderel_tWawiVersionHistory.bHandled = 1"));
        }

        public static void SetHandled(DatabaseConnector wawi, string version)
        {
            // Single quotes are doubled because the version is placed inside a SQL string literal,
            // so 1'0 becomes 1''0; a null version becomes an empty string.
            string escapedVersion = (version ?? string.Empty).Replace("'", "''");
            ExceptionUtils.DoCatched(() => wawi.Execute($"UPDATE draderel_tWawiVersionHistory SET draderel_tWawiVersionHistory.bHandled = 1 WHERE draderel_tWawiVersionHistory.cVersion = '{escapedVersion}'"));
        }
    }
}
