namespace WELSANEX.SERVICES {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class WelsanexServicesRes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal WelsanexServicesRes() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WELSANEX.SERVICES.WelsanexServicesRes", typeof(WelsanexServicesRes).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string LicenseDevLimMsg {
            get {
                return ResourceManager.GetString("LicenseDevLimMsg", resourceCulture);
            }
        }
        
        internal static string NoLicenseKeyMsg {
            get {
                return ResourceManager.GetString("NoLicenseKeyMsg", resourceCulture);
            }
        }
        
        internal static string NoModuleLicenseMsg {
            get {
                return ResourceManager.GetString("NoModuleLicenseMsg", resourceCulture);
            }
        }
        
        internal static string NoValidLicenseKey {
            get {
                return ResourceManager.GetString("NoValidLicenseKey", resourceCulture);
            }
        }
        
        internal static string NoValidLicenseKeyMsg {
            get {
                return ResourceManager.GetString("NoValidLicenseKeyMsg", resourceCulture);
            }
        }
        
        internal static string NoValidLicenseMsg {
            get {
                return ResourceManager.GetString("NoValidLicenseMsg", resourceCulture);
            }
        }
        
        internal static string ServiceNotStartedMsg {
            get {
                return ResourceManager.GetString("ServiceNotStartedMsg", resourceCulture);
            }
        }
        
        internal static string ServiceStaredMsg {
            get {
                return ResourceManager.GetString("ServiceStaredMsg", resourceCulture);
            }
        }
        
        internal static string ServiceStoppedMsg {
            get {
                return ResourceManager.GetString("ServiceStoppedMsg", resourceCulture);
            }
        }
    }
}
