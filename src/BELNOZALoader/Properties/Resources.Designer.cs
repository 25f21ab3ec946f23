namespace BELNOZALoader.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("BELNOZALoader.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static string CbzFileEnding {
            get {
                return ResourceManager.GetString("CbzFileEnding", resourceCulture);
            }
        }
        
        internal static string MaximizeBaudRateToolTip {
            get {
                return ResourceManager.GetString("MaximizeBaudRateToolTip", resourceCulture);
            }
        }
        
        internal static string RegisterFileEnding {
            get {
                return ResourceManager.GetString("RegisterFileEnding", resourceCulture);
            }
        }
        
        internal static string UnregisterFileEnding {
            get {
                return ResourceManager.GetString("UnregisterFileEnding", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap eltaTo_logo {
            get {
                object obj = ResourceManager.GetObject("eltaTo_logo", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
