using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Draderel.Utils.Properties
{
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
	internal class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(Draderel.Utils.Properties.Resources.resourceMan, null))
				{
					ResourceManager resourceManager = new ResourceManager("Draderel.Utils.Properties.Resources", typeof(Draderel.Utils.Properties.Resources).Assembly);
					Draderel.Utils.Properties.Resources.resourceMan = resourceManager;
				}
				return Draderel.Utils.Properties.Resources.resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return Draderel.Utils.Properties.Resources.resourceCulture;
			}
			set
			{
				Draderel.Utils.Properties.Resources.resourceCulture = value;
			}
		}

		internal static byte[] tidy
		{
			get
			{
				return (byte[])Draderel.Utils.Properties.Resources.ResourceManager.GetObject("tidy", Draderel.Utils.Properties.Resources.resourceCulture);
			}
		}

		internal Resources()
		{
		}
	}
}
