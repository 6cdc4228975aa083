namespace BRIVINEX.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:62037/website/servicios/cli/info_fenvovelWeb.asmx")]
        public string BRIVINEX_FENVOVEL_info_info_fenvovelWeb {
            get {
                return ((string)(this["BRIVINEX_FENVOVEL_info_info_fenvovelWeb"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:56973/website/servicios/cli/docsFenvovel.asmx")]
        public string BRIVINEX_FENVOVEL_docs_docsFenvovel {
            get {
                return ((string)(this["BRIVINEX_FENVOVEL_docs_docsFenvovel"]));
            }
        }
            
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8091/servicios/cli/info_sammWeb.asmx")]
        public string BRIVINEX_SAMM_info_info_sammWeb {
            get {
                return ((string)(this["BRIVINEX_SAMM_info_info_sammWeb"]));
            }
        }
    }
}
