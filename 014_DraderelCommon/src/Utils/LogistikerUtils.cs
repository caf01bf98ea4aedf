/*
 * Discovers logistics implementations by reflection and picks one by carrier name.
 * GetAllLogistiker creates a fresh instance of every concrete ILogistiker type in the loaded
 * assemblies. GetLogistiker walks that list and returns the first entry whose IsLogistiker accepts
 * the given name or its mapped VersandDienstleister value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Draderel.Common.Exchange;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Interface;

namespace Draderel.Common.Utils
{
	public static class LogistikerUtils
	{
		#region DECLARATIONS
		/// <summary>
		/// Gets all logistiker.
		/// </summary>
		/// <param name="shop">The shop.</param>
		/// <returns></returns>
		public static List<ILogistiker> GetAllLogistiker(UShop shop)
		{
			Assembly[] allast = null;
			try
			{
				allast = AppDomain.CurrentDomain.GetAssemblies();
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}

			List<ILogistiker> all = new List<ILogistiker>();
			if (allast != null)
			{
				foreach (Assembly assembly in allast)
				{
					try
					{
						// GetTypes can throw for an assembly whose types cannot all be loaded;
						// that assembly is then logged and skipped as a whole.
						foreach (var type in assembly.GetTypes())
						{
							// IsAbstract is also true for interfaces, so this excludes ILogistiker
							// itself. Types need a public parameterless constructor; otherwise
							// creation throws and the type is logged and skipped.
							if (!type.IsAbstract && typeof(ILogistiker).IsAssignableFrom(type))
							{
								
								try
								{
									ILogistiker logistiker = Activator.CreateInstance(type) as ILogistiker;
									if (logistiker != null)
										all.Add(logistiker);
								}
								catch (Exception ex)
								{
									Log.Error(ex);
								}
							}
						}
					}
					catch (Exception ex)
					{
						Log.Error(ex);
					}
				}
			}

			return all;
		}


        /// <summary>
        /// Gets the logistiker.
        /// </summary>
        /// <param name="shop">The shop.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static ILogistiker GetLogistiker(UShop shop, string name)
		{
            // Starts as Other and stays Other if mapping throws, so a logistiker that accepts
            // "Other" can match a name that could not be mapped.
            VersandDienstleister vdl = VersandDienstleister.Other;
            ExceptionUtils.DoCatched(() =>
            {
                vdl = new VersandInfo() { Versanddienstleister = name }.TryMapVersandDienstleister();
            }, false, Log.LogLevel.Warning);

            // Builds new instances on every call. The search order follows assembly and type
            // enumeration, and null is returned when nothing matches.
            foreach (var logistiker in GetAllLogistiker(shop))
			{
				if (logistiker.IsLogistiker(name) || logistiker.IsLogistiker(vdl.ToString()))
				{
					return logistiker;
				}
			}

	        return null;
        }
        #endregion
    }
}
