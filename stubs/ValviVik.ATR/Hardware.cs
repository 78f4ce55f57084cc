// Stand-in for the host program's machine-management SDK (not available here): only the
// members that the plug-in and the example call.
using System;
using System.Collections.Generic;
using System.Configuration;

namespace ValviVik.ATR.Hardware
{
    [AttributeUsage(AttributeTargets.Class)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name)
        {
            Name = name;
        }

        // The machine name as the host shows it.
        public string Name { get; private set; }
    }

    public class SettingChoice
    {
        public SettingChoice(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    // What a settings screen asks of a plug-in's settings.
    public interface ISettingsHelper
    {
        ApplicationSettingsBase GetCribSettings(int crib, Type machineType);
        bool IsBrowsable(string propertyName);
        bool IsMasked(string propertyName);
        bool IsReadOnly(string propertyName);
    }

    public interface IProvideSettingsChoices
    {
        IEnumerable<SettingChoice> GetChoices(string propertyName);
    }
}
