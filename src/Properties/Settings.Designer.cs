namespace ToolCubeMachine.Properties {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase, ValviVik.ATR.Hardware.ISettingsHelper, ValviVik.ATR.Hardware.IProvideSettingsChoices {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        private static global::System.Collections.Generic.List<string> _browsables = null;
        private static global::System.Collections.Generic.Dictionary<int, Settings> _cribSettings = new System.Collections.Generic.Dictionary<int, Settings>();
        private static global::System.Collections.Generic.Dictionary<string, string> _propertyCategories = null;
        private static string[] _readOnly = new string[] {
                "ComPort"};
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "value")]
        [global::System.Configuration.SettingsDescription(@"If FALSE, the drawer will open to the next available slot with bin quantity ≥ default issue quantity.  If TRUE, the application will prompt the user for their requested quantity, then the drawer will open to the position exposing that quantity. This option is not functional when drawers are grouped. Default = FALSE. ")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ExtendedCube {
            get {
                return ((bool)(this["ExtendedCube"]));
            }
            set {
                this["ExtendedCube"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "value")]
        [global::System.Configuration.SettingsDescription("Com port value for the machine control board. Default = COM1.")]
        [global::System.Configuration.DefaultSettingValueAttribute("COM1")]
        public string ComPort {
            get {
                return ((string)(this["ComPort"]));
            }
            set {
                this["ComPort"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "value")]
        [global::System.Configuration.DefaultSettingValueAttribute("12")]
        public int MaxCompartments {
            get {
                return ((int)(this["MaxCompartments"]));
            }
            set {
                this["MaxCompartments"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "value")]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int MinDepth {
            get {
                return ((int)(this["MinDepth"]));
            }
            set {
                this["MinDepth"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "value")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CubeOnePocket {
            get {
                return ((bool)(this["CubeOnePocket"]));
            }
            set {
                this["CubeOnePocket"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "value")]
        [global::System.Configuration.SettingsDescription("The range, between 1 and 31, to determine if a drawer is being opened too quickly. " +
            "Each unit acts as 13.3 milliseconds. If the drawer is being opened faster than " +
            "this amount of time the drawers will relock immediately. Default = 4, or 53.2 mil" +
            "liseconds.")]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int SpeedBump {
            get {
                return ((int)(this["SpeedBump"]));
            }
            set {
                this["SpeedBump"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "value")]
        [global::System.Configuration.SettingsDescription("If FALSE, the controller board will reset only as needed.  If TRUE, the controller " +
            "board will reset every time a drawer is opened. Default = FALSE")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ResetAfterAllOpens {
            get {
                return ((bool)(this["ResetAfterAllOpens"]));
            }
            set {
                this["ResetAfterAllOpens"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "value")]
        [global::System.Configuration.SettingsDescription("The amount of time, in seconds, after pressing the Issue Button that the user has to " +
            "open a drawer before it relocks. Default = 10.")]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int LockDrawer {
            get {
                return ((int)(this["LockDrawer"]));
            }
            set {
                this["LockDrawer"] = value;
            }
        }
        
        public Settings() {}

        public Settings(int crib)
            : base(crib.ToString()) {}

        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {}

        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {}

        public System.Configuration.ApplicationSettingsBase GetDefaultSettings(Type machineType) {
            return Settings.Default;
        }

        public bool IsVisibleCentrally(string propertyName) {
            return true;
        }

        public System.Configuration.ApplicationSettingsBase GetCribSettings(int crib, Type machineType) {
            if(_cribSettings.ContainsKey(crib) == false) { _cribSettings[crib] = new Settings(crib); }
            return _cribSettings[crib];
        }

        public bool IsBrowsable(string propertyName) {
            return BrowsableProperties() != null && BrowsableProperties().Contains(propertyName);
        }

        public bool IsMasked(string propertyName) {
            return false;
        }

        public System.Collections.Generic.IEnumerable<string> GetAllCategories() {
            return new List<string>(GetPropertyCategories().Select(o => o.Value).Distinct());
        }

        public string GetCategory(string propertyName) {
            if(GetPropertyCategories().ContainsKey(propertyName) == false) return string.Empty;
            return GetPropertyCategories()[propertyName];
        }

        private static List<string> BrowsableProperties() {
            if(_browsables == null) {
                _browsables = new List<string>();
                _browsables.Add("LockDrawer");
                _browsables.Add("SpeedBump");
                _browsables.Add("ExtendedCube");
                _browsables.Add("ResetAfterAllOpens");
                _browsables.Add("ComPort");
            }

            return _browsables;
        }

        private static Dictionary<string, string> GetPropertyCategories() {
            if(_propertyCategories == null) { _propertyCategories = new Dictionary<string, string>(); }
            return _propertyCategories;
        }

        public IEnumerable<ValviVik.ATR.Hardware.SettingChoice> GetChoices(string propertyName) {
            if(propertyName.ToUpper().Contains("PORT")) {
                return ValviVik.ATR.MachineManagement.Utilities.GetAvailableComPorts();
            } else {
                return null;
            }
        }

        public bool IsReadOnly(string propertyName) {
            return _readOnly.Any(r => string.Equals(r, propertyName, StringComparison.InvariantCultureIgnoreCase));
        }

        public int? GetCribType() {
            return 20;
        }
    }
}
