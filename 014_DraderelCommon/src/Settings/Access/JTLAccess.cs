/*
 * Describes a database login: instance, user, password, database and company, plus connection-pool
 * and timeout options. Unlike the market access classes, it derives directly from SettingsBase and
 * implements ILogin. A new instance starts from an empty settings dictionary filled with defaults,
 * while Load returns the instance held by the stored shop settings. Equality and hashing use a
 * fixed list of values through EqualityUtils.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Utils;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Common.Settings.Access
{
	public class JTLAccess : SettingsBase, ILogin
	{
		/// <summary>
		/// Caches Pooling once it is set on this instance, so later reads skip the stored value.
		/// </summary>
		private bool? pooling;

		public string Instance
		{
			get { return GetSetting("Instance"); }
			set { SetSetting("Instance", value); }
		}

		public string User
		{
			get { return GetSetting("User", true); }
			set { SetSetting("User", value, true); }
		}

		public string Password
		{
			get { return GetSetting("Password", true); }
			set { SetSetting("Password", value, true); }
		}

		public string Database
		{
			get { return GetSetting("Database"); }
			set { SetSetting("Database", value); }
		}

		public long Company
		{
			get { return GetIntSetting("Company"); }
			set { SetSetting("Company", value); }
		}

		public bool Pooling
		{
			// A value set on this instance wins. Otherwise the stored flag is read, with true
			// passed as the default.
			get { return (pooling ?? GetBoolSetting("Pooling", true)); }
			set { pooling = value; SetSetting("Pooling", value); }
		}

		public int MinPoolSize
		{
			// GetIntSetting returns a long, which is narrowed here. Convert.ToInt32 throws
			// OverflowException for values outside the int range.
			get { return Convert.ToInt32(GetIntSetting("MinPoolSize", 5)); }
			set { SetSetting("MinPoolSize", Convert.ToInt32(value)); }
		}

		public int MaxPoolSize
		{
			get { return Convert.ToInt32(GetIntSetting("MaxPoolSize", 20)); }
			set { SetSetting("MaxPoolSize", Convert.ToInt32(value)); }
		}

		public int ConnectionTimeout
		{
			get { return Convert.ToInt32(GetIntSetting("ConnectionTimeout", 30)); }
			set { SetSetting("ConnectionTimeout", Convert.ToInt32(value)); }
		}

		public int CommandTimeout
		{
			// Stored values above 60 are capped: a stored 90 reads back as 60, while 45 stays 45.
			// The setter still stores the raw number.
			get { var timeout = Convert.ToInt32(GetIntSetting("CommandTimeout", 60)); return timeout > 60 ? 60 : timeout; }
			set { SetSetting("CommandTimeout", Convert.ToInt32(value)); }
		}

		public string ConnectionIdentifier
		{
			get
			{
				return Instance + Database + User;
			}
		}

		public List<string> Companies
		{
			get { return null; }
		}

		public JTLAccess()
		{
			// SetData runs first so the property setters below have a dictionary to write into.
			SetData(new Dictionary<string, Dictionary<string, string>>());

			// These defaults match the fallbacks the getters pass, for example MinPoolSize 5,
			// MaxPoolSize 20 and CommandTimeout 60.
			Instance = "localhost\\JTLWAWI";
			User = "sa";
			Password = "sa04jT14";
			Database = "eazybusiness";
			Company = 0;
			// Setting Pooling here also fills the pooling cache, so this instance keeps answering
			// true until Pooling is set again.
			Pooling = true;
			MinPoolSize = 5;
			MaxPoolSize = 20;
			ConnectionTimeout = 30;
			CommandTimeout = 60;
		}

		public static JTLAccess Load(DatabaseConnector unicorn, UShop shop)
		{
			// Returns the JtlAccess held by the loaded shop settings rather than building a new
			// one.
			return ShopSettings.Load(unicorn, shop).JtlAccess;
		}

		public override bool Equals(object obj)
		{
			return EqualityUtils.Equals(this, obj, GetValues);
		}

		public override int GetHashCode()
		{
			return EqualityUtils.GetHashCode(GetValues(this));
		}

		/// <summary>
		/// ConnectionTimeout and CommandTimeout are not listed, so two logins that differ only in
		/// timeouts compare equal and hash alike.
		/// </summary>
		private static object[] GetValues(JTLAccess access)
		{
			return new object[]
			{
				access.Instance,
				access.User,
				access.Password,
				access.Database,
				access.Company,
				access.Pooling,
				access.MinPoolSize,
				access.MaxPoolSize
			};
		}

		public override string ToString()
		{
			// Formats as database@instance; for example, a database db on instance host\X prints
			// as db@host\X.
			return Database + "@" + Instance;
		}
	}
}
