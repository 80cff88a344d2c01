namespace PeldaDex.Common.Properties {
    using System;
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0." +
        "0")]
    [global::System.Configuration.SettingsProviderAttribute(typeof(RegistrySettingsProvider))]
    internal sealed class CommonSettings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Wrapped with Synchronized, so the shared instance can be read and written from several
        /// threads.
        /// </summary>
        private static CommonSettings defaultInstance = ((CommonSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new CommonSettings())));

        public static CommonSettings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Should be called once per run of a client app to create or return the GUID.
        /// It is circular in the sense that we have to expose a single GUID even if 
        /// we don't log a new GUID into the registry properly the first time when attempting
        /// to log the crash reports for instance, so that the next time we will use the GUID
        /// that was created this time.
        /// </summary>
        public Guid GetOrCreateInstanceGuid() {
            // The all-zero default means no GUID has been assigned yet.
            if (InstanceGuid == Guid.Empty) {
                // No null testing since this is auto-generated
                InstanceGuid = Guid.NewGuid();
                try {
                    Save();
                } catch (Exception e) {
                    Log.Write(e);
                }
            }

            return InstanceGuid;
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.3")]
        public double CrashReportThrottlePercentage {
            // The default is 0.3. The name calls it a percentage, but the unit depends on the code
            // that reads it.
            get {
                return ((double)(this["CrashReportThrottlePercentage"]));
            }
            set {
                this["CrashReportThrottlePercentage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid InstanceGuid {
            get {
                return ((global::System.Guid)(this["InstanceGuid"]));
            }
            set {
                this["InstanceGuid"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ProductionBuildOverride {
            get {
                return ((bool)(this["ProductionBuildOverride"]));
            }
            set {
                this["ProductionBuildOverride"] = value;
            }
        }
    }
}
