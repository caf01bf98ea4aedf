/*
 * A marker attribute for properties that carries no data and may be applied more than once.
 */
using System;

namespace Draderel.Common.Settings.Attributes
{
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class GuiSetterOnly : Attribute
	{
		public GuiSetterOnly()
		{
		}
	}
}
