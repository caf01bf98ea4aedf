namespace Draderel.Utils
{
	/// <summary>
	/// Returned by GetNewestInstalledSqlServer; ServicePack stays 0 when not set.
	/// </summary>
	public class SqlServer
	{
		/// <summary>
		/// Name of the version of the SQL server
		/// exampe; 2012 / 2014
		/// </summary>
		public string Version
		{
			get;
			set;
		}

		/// <summary>
		/// Service pack level of version
		/// </summary>
		public int ServicePack
		{
			get;
			set;
		}
	}
}
