#pragma warning disable 1591

namespace Draderel.Common.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    ///   Public, because other parts (Logistican) use the parcel pictures.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Draderel.Common.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string unicornProcedure {
            get {
                return ResourceManager.GetString("unicornProcedure", resourceCulture);
            }
        }
        
        public static string draderelTrigger {
            get {
                return ResourceManager.GetString("draderelTrigger", resourceCulture);
            }
        }
        
        public static string draderelView {
            get {
                return ResourceManager.GetString("draderelView", resourceCulture);
            }
        }
        
        public static string wawiFunction {
            get {
                return ResourceManager.GetString("wawiFunction", resourceCulture);
            }
        }
        
        public static string wawiProcedure {
            get {
                return ResourceManager.GetString("wawiProcedure", resourceCulture);
            }
        }
        
        public static string wawiTrigger {
            get {
                return ResourceManager.GetString("wawiTrigger", resourceCulture);
            }
        }
        
        public static string wawiView {
            get {
                return ResourceManager.GetString("wawiView", resourceCulture);
            }
        }
        
        public static byte[] msvcr100_x32 {
            get {
                return (byte[])ResourceManager.GetObject("msvcr100_x32", resourceCulture);
            }
        }
        
        public static byte[] msvcr100_x64 {
            get {
                return (byte[])ResourceManager.GetObject("msvcr100_x64", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap deutschePost {
            get {
                object obj = ResourceManager.GetObject("deutschePost", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap dhl {
            get {
                object obj = ResourceManager.GetObject("dhl", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap dpd {
            get {
                object obj = ResourceManager.GetObject("dpd", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap fedEx {
            get {
                object obj = ResourceManager.GetObject("fedEx", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap gls {
            get {
                object obj = ResourceManager.GetObject("gls", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap hermes {
            get {
                object obj = ResourceManager.GetObject("hermes", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap iloxx {
            get {
                object obj = ResourceManager.GetObject("iloxx", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap liefery {
            get {
                object obj = ResourceManager.GetObject("liefery", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap parcelOne {
            get {
                object obj = ResourceManager.GetObject("parcelOne", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap transOFlex {
            get {
                object obj = ResourceManager.GetObject("transOFlex", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap oesterreichischePost {
            get {
                object obj = ResourceManager.GetObject("oesterreichischePost", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap schweizerPost {
            get {
                object obj = ResourceManager.GetObject("schweizerPost", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap tnt {
            get {
                object obj = ResourceManager.GetObject("tnt", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap ups {
            get {
                object obj = ResourceManager.GetObject("ups", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap paket1 {
            get {
                object obj = ResourceManager.GetObject("paket1", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap paket2 {
            get {
                object obj = ResourceManager.GetObject("paket2", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap paket3 {
            get {
                object obj = ResourceManager.GetObject("paket3", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap paket4 {
            get {
                object obj = ResourceManager.GetObject("paket4", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap paket5 {
            get {
                object obj = ResourceManager.GetObject("paket5", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap paket6 {
            get {
                object obj = ResourceManager.GetObject("paket6", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap paket7 {
            get {
                object obj = ResourceManager.GetObject("paket7", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap paket8 {
            get {
                object obj = ResourceManager.GetObject("paket8", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap paket9 {
            get {
                object obj = ResourceManager.GetObject("paket9", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap paket10 {
            get {
                object obj = ResourceManager.GetObject("paket10", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap paket11 {
            get {
                object obj = ResourceManager.GetObject("paket11", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
        
        /// <summary>
        ///   Stored as the bytes of a PNG (blank placeholder), read into a Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap paket12 {
            get {
                object obj = ResourceManager.GetObject("paket12", resourceCulture);
                return new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])(obj)));
            }
        }
    }
}
