/*
 * Result codes counting from zero; Success is an alias of OK, value 0.
 */
using Draderel.Utils;

namespace Draderel.Addon.Katalogdaten.openEan
{
	public enum SuccessValue
	{
		OK,
		NotFound,
		ChecksumFehler,
		EANFalsch,
		EANNichtGlobal,
		AccessLimit,
		Success = OK
	}
}
