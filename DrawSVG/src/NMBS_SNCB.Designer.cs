namespace DrawSVG
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class NMBS_SNCB {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal NMBS_SNCB() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DrawSVG.NMBS-SNCB", typeof(NMBS_SNCB).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static byte[] dwarf_g {
            get {
                object obj = ResourceManager.GetObject("dwarf_g", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] dwarf_g_occ {
            get {
                object obj = ResourceManager.GetObject("dwarf_g_occ", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] dwarf_r {
            get {
                object obj = ResourceManager.GetObject("dwarf_r", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] dwarf_r_occ {
            get {
                object obj = ResourceManager.GetObject("dwarf_r_occ", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] dwarf_w {
            get {
                object obj = ResourceManager.GetObject("dwarf_w", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] dwarf_w_occ {
            get {
                object obj = ResourceManager.GetObject("dwarf_w_occ", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] dwarf_y {
            get {
                object obj = ResourceManager.GetObject("dwarf_y", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] dwarf_y_occ {
            get {
                object obj = ResourceManager.GetObject("dwarf_y_occ", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] signaldistant_g {
            get {
                object obj = ResourceManager.GetObject("signaldistant_g", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] signaldistant_r {
            get {
                object obj = ResourceManager.GetObject("signaldistant_r", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] signaldistant_y {
            get {
                object obj = ResourceManager.GetObject("signaldistant_y", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] signalmain_g {
            get {
                object obj = ResourceManager.GetObject("signalmain_g", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] signalmain_r {
            get {
                object obj = ResourceManager.GetObject("signalmain_r", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] signalmain_w {
            get {
                object obj = ResourceManager.GetObject("signalmain_w", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] signalmain_y {
            get {
                object obj = ResourceManager.GetObject("signalmain_y", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
