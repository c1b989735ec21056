/*
 * Generated settings for the internet monitor: one synchronized default instance exposes a
 * per-user flag that can be written, and two read-only intervals that come from the application
 * configuration. Each getter casts the object returned by the base indexer to the declared type.
 */
namespace DorreVan.Common.SystemStatus.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class InternetMonitorConfig : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the new instance so its reads and writes lock, which lets Default be
        /// shared across threads.
        /// </summary>
        private static InternetMonitorConfig defaultInstance = ((InternetMonitorConfig)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new InternetMonitorConfig())));
        
        public static InternetMonitorConfig Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// User scoped, so it has a setter; it reads false until a value is stored, and a stored
        /// value persists only after Save is called.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WasConnected {
            get {
                return ((bool)(this["WasConnected"]));
            }
            set {
                this["WasConnected"] = value;
            }
        }
        
        /// <summary>
        /// Application scoped, hence no setter; it reads 10000 unless the configuration file sets
        /// another value.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int PingInterval {
            get {
                return ((int)(this["PingInterval"]));
            }
        }
        
        /// <summary>
        /// Read-only like PingInterval; it reads 60000 unless the configuration file overrides it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60000")]
        public int BandwidthRefreshInterval {
            get {
                return ((int)(this["BandwidthRefreshInterval"]));
            }
        }
    }
}
