namespace VALTABEX.Project.Extensions.ModbusConnect.Properties {
    /// <summary>
    ///   The user settings of the server. The application settings are read from the
    ///   .dll.config file through the ReadString/ReadNumber/ReadBool helpers.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        ///   The subscribed tags per client location, as compressed JSON.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Subscriptions {
            get {
                return ((string)(this["Subscriptions"]));
            }
            set {
                this["Subscriptions"] = value;
            }
        }
    }
}
