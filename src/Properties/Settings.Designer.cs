using System;
using System.Collections.Generic;
using System.Linq;

namespace MagLockOneInterface.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase, ValviVik.ATR.Hardware.ISettingsHelper, ValviVik.ATR.Hardware.IProvideSettingsChoices {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        private static System.Collections.Generic.Dictionary<int, Settings> _cribSettings = new System.Collections.Generic.Dictionary<int, Settings>();
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The amount of time, in seconds, before communication to the machine control board wi" +
            "ll time out.  Default = 30")]
        public int Timeout {
            get {
                return ((int)(this["Timeout"]));
            }
            set {
                this["Timeout"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Com port value for the machine control board.  Default = COM1")]
        [global::System.Configuration.DefaultSettingValueAttribute("COM1")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ComPort {
            get {
                return ((string)(this["ComPort"]));
            }
            set {
                this["ComPort"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The amount of time, in milliseconds, between the application sending a command to" +
            " the control board and attempting to read it. Default = 300")]
        public int SleepTry {
            get {
                return ((int)(this["SleepTry"]));
            }
            set {
                this["SleepTry"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("27")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The length of text, in characters, of the machine status reply.The original machin" +
            "e protocol calls for 27 bytes.")]
        public int StatusReplyLength {
            get {
                return ((int)(this["StatusReplyLength"]));
            }
            set {
                this["StatusReplyLength"] = value;
            }
        }
        
        public Settings() {
        }
        
        public Settings(string crib) : base(crib) {
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
        
        public global::System.Configuration.ApplicationSettingsBase GetDefaultSettings(System.Type machineType) {
            return Settings.Default;
        }
        
        public System.Configuration.ApplicationSettingsBase GetCribSettings(int crib, System.Type machineType) {
            if (!_cribSettings.ContainsKey(crib)) {
                _cribSettings[crib] = new Settings(crib.ToString());
            }
            return _cribSettings[crib];
        }

        public bool IsBrowsable(string propertyName)
        {
            return true;
        }
        
        public bool IsMasked(string propertyName)
        {
            return false;
        }

        private static List<string> _browsables;

        private static List<string> BrowsableProperties()
        {
            if (_browsables == null)
            {
                _browsables = new List<string>()
                {

                };
            }

            return _browsables;
        }

        public bool IsVisibleCentrally(string propertyName)
        {
            return true;
        }

        public IEnumerable<string> GetAllCategories()
        {
            return new List<string>((from o in GetPropertyCategories() select o.Value).Distinct());
        }

        public string GetCategory(string propertyName)
        {
            if (!GetPropertyCategories().ContainsKey(propertyName))
            {
                return String.Empty;
            }

            return GetPropertyCategories()[propertyName];
        }

        static Dictionary<string, string> _propertyCategories = null;
        static Dictionary<string, string> GetPropertyCategories()
        {
            if (_propertyCategories == null)
            {
                _propertyCategories = new Dictionary<string, string>();

                //However, if you have added descriptive categories to this class, you could return them here and the Settings grid will sort
            }

            return _propertyCategories;
        }


        public IEnumerable<ValviVik.ATR.Hardware.SettingChoice> GetChoices(string propertyName)
        {
            //This is a special case that returns the list of com ports because we didn't know what they'd be at build time.
            if (propertyName.ToUpper().Contains("PORT"))
            {
                return ValviVik.ATR.MachineManagement.Utilities.GetAvailableComPorts();
            }

            return null;
        }        

        static string[] _readOnly = new[]
        {
            "ComPort",
            "StatusReplyLength",
        };

        public bool IsReadOnly(string propertyName)
        {
            return _readOnly.Any(r => String.Equals(r, propertyName, StringComparison.InvariantCultureIgnoreCase));
        }

        public int? GetCribType()
        {
            return 18;
        }
    }
}
