namespace Draderel.Common.Interface
{
	/// <summary>
	/// Generic parameter holder. The meaning of each option depends on the action that reads it.
	/// </summary>
	public class ActionInterface
	{
		/// <summary>
		/// Option1
		/// </summary>
		public string string1 { get; set; }

		/// <summary>
		/// Option2
		/// </summary>
		public string string2 { get; set; }

		/// <summary>
		/// Option1
		/// </summary>
		public int int1 { get; set; }

		/// <summary>
		/// Option2
		/// </summary>
		public int int2 { get; set; }

		/// <summary>
		/// Option1
		/// </summary>
		public double double1 { get; set; }

		/// <summary>
		/// Option2
		/// </summary>
		public double double2 { get; set; }

		/// <summary>
		/// Option1
		/// </summary>
		public bool bool1 { get; set; }

		/// <summary>
		/// Option2
		/// </summary>
		public bool bool2 { get; set; }

		/// <summary>
		/// Option1
		/// </summary>
		public object object1 { get; set; }

		/// <summary>
		/// Option2
		/// </summary>
		public object object2 { get; set; }
	}
}
