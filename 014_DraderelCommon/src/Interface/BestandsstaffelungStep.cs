/*
 * Pairs an UpTo bound with a Stock value for one step.
 */
namespace Draderel.Common.Interface
{
	public class BestandsstaffelungStep
	{
		public long UpTo { get; set; }
		public long Stock { get; set; }

	}
}
