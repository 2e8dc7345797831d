namespace AppLimit.CloudComputing.SharpBox.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://portal.example/_vti_bin/Lists.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string AppLimit_CloudComputing_SharpBox_SharepointListService_Lists {
            get {
                return ((string)(this["AppLimit_CloudComputing_SharpBox_SharepointListService_Lists"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://portal.example/_vti_bin/Copy.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string AppLimit_CloudComputing_SharpBox_SharepointCopyService_Copy {
            get {
                return ((string)(this["AppLimit_CloudComputing_SharpBox_SharepointCopyService_Copy"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://portal.example/_vti_bin/usergroup.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string AppLimit_CloudComputing_SharpBox_SharepointUserGroupService_UserGroup {
            get {
                return ((string)(this["AppLimit_CloudComputing_SharpBox_SharepointUserGroupService_UserGroup"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://portal.example/_vti_bin/TaxonomyClientService.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string AppLimit_CloudComputing_SharpBox_SharepointTaxonomyService_Taxonomy_x0020_web_x0020_service {
            get {
                return ((string)(this["AppLimit_CloudComputing_SharpBox_SharepointTaxonomyService_Taxonomy_x0020_web_x0020_service"]));
            }
        }
    }
}
