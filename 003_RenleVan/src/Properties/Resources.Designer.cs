namespace RenleVan.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("RenleVan.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static global::System.Drawing.Icon vsig1 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("vsig1", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Icon vsig2 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("vsig2", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Icon vsig3 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("vsig3", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Icon gps0 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("gps0", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Icon gps1 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("gps1", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Icon gps2 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("gps2", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Icon gps3 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("gps3", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Icon gps4 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("gps4", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Icon gps5 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("gps5", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Icon gps6 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("gps6", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Icon gps7 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("gps7", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Icon gps8 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("gps8", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap _63erroMapa {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("_63erroMapa", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap ArrowUp {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("ArrowUp", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap ArrowDown {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("ArrowDown", resourceCulture)));
            }
        }
    }
}
