/*
 * Two classes of the same shape, each wrapping one object that only its constructor sets.
 */
namespace Draderel.Utils
{
	public class ProtectedValue
	{
		public object Value
		{
			get;
			private set;
		}

		public ProtectedValue(object value)
		{
			Value = value;
		}
	}

	public class EncodeProtectedValue
	{
		public object Value
		{
			get;
			private set;
		}

		public EncodeProtectedValue(object value)
		{
			Value = value;
		}
	}
}
