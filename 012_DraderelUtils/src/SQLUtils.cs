/*
 * Reads installed SQL Server versions from the Windows registry and maps the highest one to a
 * release label and service pack; it also strips a fixed set of SQL keywords from query text.
 * GetNewestInstalledSqlServer fills a list through FindSqlServer, which reads both the native and
 * Wow6432Node instance paths and parses each version string. It then sorts the list descending and
 * passes the top entry to ConvertVersionToName. That method walks a descending chain of thresholds
 * through IsVersionHigherOrEqual.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Draderel.Utils
{
	public static class SQLUtils
	{
		/// <summary>
		/// Keywords removed by DeleteBadFunctions, matched as whole words regardless of case.
		/// </summary>
		private static readonly List <string> badFunctions = new List <string> { "insert", "update", "delete", "truncate", "drop", "join" };

		/// <summary>
		/// Deletes potentially bad functions from query
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public static string DeleteBadFunctions(string query)
		{
			foreach (string bad in badFunctions)
			{
				// The \b anchors match only whole words, so "updated" or "drop_x" stay intact,
				// while "SELECT a FROM t; DROP TABLE t" becomes "SELECT a FROM t;  TABLE t" with
				// the surrounding spaces left behind.
				query = Regex.Replace(query, @"\b" + bad + @"\b", String.Empty, RegexOptions.IgnoreCase);
			}

			return query;
		}

		/// <summary>
		/// Gets newest installed SQL Server
		/// </summary>
		/// <returns></returns>
		public static SqlServer GetNewestInstalledSqlServer()
		{
			List <Version> installedServers = new List <Version>();

			// The list is passed in empty and filled in place; duplicate versions found in both
			// registry views are added once.
			FindSqlServer(ref installedServers);

			if (installedServers.Count == 0)
			{
				// Null means no readable instance version was found in either registry path.
				return null;
			}

			// Sort heigher to lower
			installedServers = installedServers.OrderByDescending(p => p).ToList();

			// Takes the highest version; the result can still be null if that version is below
			// every threshold in ConvertVersionToName.
			return ConvertVersionToName(installedServers[0]);
		}

		static void FindSqlServer(ref List <Version> servers)
		{
			// Detect whether its a 64 bit or 32 bit system
			var registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;

			using (
				RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
			{
				// Search 64 bit registry
				try
				{
					// Each value under this key is named after an instance; its data is the folder
					// name used in the next path.
					RegistryKey instanceKey = key.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false);

					if (instanceKey != null)
					{
						foreach (var instanceName in instanceKey.GetValueNames())
						{
							try
							{
								// Any exception for one instance, including a missing
								// CurrentVersion value whose ToString fails on null, lands in the
								// empty catch and only skips that instance.
								RegistryKey reg = key.OpenSubKey(
									string.Format(@"SOFTWARE\Microsoft\Microsoft SQL Server\{0}\MSSQLServer\CurrentVersion", instanceKey.GetValue(instanceName)), false);

								if (reg != null)
								{
									string versionString = reg.GetValue("CurrentVersion").ToString();
									if (!string.IsNullOrEmpty(versionString))
									{
										Version versionNumber = ConvertVersionStringToVersionNumber(versionString);

										// Version compares by value, so an instance seen again
										// under the second path is not listed twice.
										if (!servers.Contains(versionNumber))
										{
											servers.Add(versionNumber);
										}
									}
								}
							}
							catch
							{
							}
						}
					}
				}
				catch
				{
				}

				// Search 32 bit registry
				try
				{
					// Same lookup as above, but under the Wow6432Node path, opened from the same
					// base key view.
					RegistryKey instanceKey = key.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Microsoft SQL Server\Instance Names\SQL", false);

					if (instanceKey != null)
					{
						foreach (var instanceName in instanceKey.GetValueNames())
						{
							try
							{
								RegistryKey reg = key.OpenSubKey(
									string.Format(@"SOFTWARE\Wow6432Node\Microsoft\Microsoft SQL Server\{0}\MSSQLServer\CurrentVersion", instanceKey.GetValue(instanceName)), false);

								if (reg != null)
								{
									string versionString = reg.GetValue("CurrentVersion").ToString();
									if (!string.IsNullOrEmpty(versionString))
									{

										Version newVersion = ConvertVersionStringToVersionNumber(versionString);

										if (!servers.Contains(newVersion))
										{
											servers.Add(newVersion);
										}
									}
								}
							}
							catch
							{
							}
						}
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Parses a dotted string such as "15.0.2000.5" into a Version for ordering and threshold
		/// checks.
		/// </summary>
		private static Version ConvertVersionStringToVersionNumber(string versionString)
		{
			try
			{
				return new Version(versionString);
			}
			catch
			{
				return new Version("0");
			}
		}
		private static SqlServer ConvertVersionToName(Version version)
		{

			//2025
			if (IsVersionHigherOrEqual(version, "17.00.1000"))
			{
				return new SqlServer()
				{
					Version = "2025",
				};
			}

			//2022
			if (IsVersionHigherOrEqual(version, "16.00.1000"))
			{
				return new SqlServer()
				{
					Version = "2022",
				};
			}

			//2019
			if (IsVersionHigherOrEqual(version, "15.00.2000"))
			{
				// Example: "15.0.2000.5" fails the 17.0.1000 and 16.0.1000 checks, then passes
				// 15.0.2000 and maps to "2019"; a higher build number alone (15.0.4000) also lands
				// here.
				return new SqlServer()
				{
					Version = "2019",
				};
			}

			//2017
			if (IsVersionHigherOrEqual(version, "14.00.1000"))
			{
				return new SqlServer()
				{
					Version = "2017",
				};
			}

			//2016
			if (IsVersionHigherOrEqual(version, "13.00.1601"))
			{
				return new SqlServer()
				{
					Version = "2016",
				};
			}

			//2014
			if (IsVersionHigherOrEqual(version, "12.00.2000"))
			{
				return new SqlServer()
				{
					Version = "2014",
				};
			}

			//2012 
			if (IsVersionHigherOrEqual(version, "11.00.5058"))
			{
				return new SqlServer()
				{
					Version = "2012",
					ServicePack = 2,
				};
			}
			// Example: 11.0.3000.0 is below 11.0.5058, so it fails the previous check and stops
			// here as 2012 with ServicePack 1.
			if (IsVersionHigherOrEqual(version, "11.00.3000"))
			{
				return new SqlServer()
				{
					Version = "2012",
					ServicePack = 1,
				};
			}
			if (IsVersionHigherOrEqual(version, "11.00.2100"))
			{
				return new SqlServer()
				{
					Version = "2012",
					ServicePack = 0,
				};
			}

			//2008 R2
			if (IsVersionHigherOrEqual(version, "10.50.6000"))
			{
				return new SqlServer()
				{
					Version = "2008R2",
					ServicePack = 3,
				};
			}
			if (IsVersionHigherOrEqual(version, "10.50.4000"))
			{
				return new SqlServer()
				{
					Version = "2008R2",
					ServicePack = 2,
				};
			}
			if (IsVersionHigherOrEqual(version, "10.50.2500"))
			{
				return new SqlServer()
				{
					Version = "2008R2",
					ServicePack = 1,
				};
			}
			if (IsVersionHigherOrEqual(version, "10.50.1600"))
			{
				return new SqlServer()
				{
					Version = "2008R2",
					ServicePack = 0,
				};
			}

			//2008
			if (IsVersionHigherOrEqual(version, "10.00.6000"))
			{
				return new SqlServer()
				{
					Version = "2008",
					ServicePack = 4,
				};
			}
			if (IsVersionHigherOrEqual(version, "10.00.5500"))
			{
				return new SqlServer()
				{
					Version = "2008",
					ServicePack = 3,
				};
			}
			if (IsVersionHigherOrEqual(version, "10.00.4000"))
			{
				return new SqlServer()
				{
					Version = "2008",
					ServicePack = 2,
				};
			}
			if (IsVersionHigherOrEqual(version, "10.00.2531"))
			{
				return new SqlServer()
				{
					Version = "2008",
					ServicePack = 1,
				};
			}
			if (IsVersionHigherOrEqual(version, "10.00.1600"))
			{
				return new SqlServer()
				{
					Version = "2008",
					ServicePack = 0,
				};
			}


			//2005
			if (IsVersionHigherOrEqual(version, "9.00.5000"))
			{
				return new SqlServer()
				{
					Version = "2005",
					ServicePack = 4,
				};
			}
			if (IsVersionHigherOrEqual(version, "9.00.4035"))
			{
				return new SqlServer()
				{
					Version = "2005",
					ServicePack = 3,
				};
			}
			if (IsVersionHigherOrEqual(version, "9.00.3042"))
			{
				return new SqlServer()
				{
					Version = "2005",
					ServicePack = 2,
				};
			}
			if (IsVersionHigherOrEqual(version, "9.00.2047"))
			{
				return new SqlServer()
				{
					Version = "2005",
					ServicePack = 1,
				};
			}
			if (IsVersionHigherOrEqual(version, "9.00.1399"))
			{
				return new SqlServer()
				{
					Version = "2005",
					ServicePack = 0,
				};
			}

			// Reached for versions below 9.0.1399.
			return null;
		}

		/// <summary>
		/// Checks if oldVersion is heigher than or equal to newVersion.
		/// </summary>
		/// <param name="oldVersion"></param>
		/// <param name="newVersion"></param>
		/// <returns></returns>
		public static bool IsVersionHigherOrEqual(Version oldVersion, string newVersion)
		{
			// Despite the parameter names, this returns true when the first argument is at least
			// the parsed threshold; "16.00.1000" parses as 16.0.1000 with no revision, so
			// 16.0.1000.6 still compares as higher.
			return oldVersion.CompareTo(new Version(newVersion)) >= 0;
		}
	}
}
