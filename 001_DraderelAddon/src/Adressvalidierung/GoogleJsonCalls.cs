/*
 * Plain classes mirroring the geocoding JSON, with lowercase and underscore property names
 * matching its keys so Newtonsoft.Json can fill them in AdressValidierer.Check. Only status,
 * results and each result's address_components with their names and types are read there. Corners
 * or fields absent from the response keep their default values, 0 for coordinates and null for
 * objects.
 */
namespace Draderel.Addon.Adressvalidierung
{
	class GoogleAnswer
	{
		public Result[] results { get; set; }
		public string status { get; set; }
	}

	class Result
	{
		public AddressComponent[] address_components { get; set; }
		public string formatted_address { get; set; }
		public Geometry geometry { get; set; }
		public string[] types { get; set; }
		public bool partial_match { get; set; }
	}

	/// <summary>
	/// One part of an address; types lists the kinds it belongs to, such as route, street_number,
	/// postal_code, locality or country.
	/// </summary>
	class AddressComponent
	{
		public string long_name { get; set; }
		public string short_name { get; set; }
		public string[] types { get; set; }
	}

	class Geometry
	{
		public Location location { get; set; }
		public string location_type { get; set; }
		public Viewport viewport { get; set; }
		public Bounds bounds { get; set; }
	}

	class Location
	{
		public double lat { get; set; }
		public double lng { get; set; }
	}

	class Viewport
	{
		public Northeast northeast { get; set; }
		public Northwest northwest { get; set; }
		public Southeast southeast { get; set; }
		public Southwest southwest { get; set; }
	}

	class Bounds
	{
		public Northeast northeast { get; set; }
		public Northwest northwest { get; set; }
		public Southeast southeast { get; set; }
		public Southwest southwest { get; set; }
	}

	class Northeast
	{
		public double lat { get; set; }
		public double lng { get; set; }
	}

	class Northwest
	{
		public double lat { get; set; }
		public double lng { get; set; }
	}

	class Southeast
	{
		public double lat { get; set; }
		public double lng { get; set; }
	}

	class Southwest
	{
		public double lat { get; set; }
		public double lng { get; set; }
	}
}
