namespace TaskScheduler {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed class TheApp : global::System.Configuration.ApplicationSettingsBase {
        
        private static TheApp defaultInstance = ((TheApp)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new TheApp())));
        
        public static TheApp Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AccelCalibrationWizard.exe")]
        public string TaskCommand {
            get {
                return ((string)(this["TaskCommand"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/AUTORUN")]
        public string TaskCommandArgs {
            get {
                return ((string)(this["TaskCommandArgs"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("BrabeVik Calibration Wizard")]
        public string TaskName {
            get {
                return ((string)(this["TaskName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("BrabeVik Wizard to detect if the Accelerometer is calibrated or not")]
        public string TaskComment {
            get {
                return ((string)(this["TaskComment"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Administrators")]
        public string TaskUserAccount {
            get {
                return ((string)(this["TaskUserAccount"]));
            }
        }
    }
}
