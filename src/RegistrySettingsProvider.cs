/*
 * Stores application settings as registry values under one subkey. The subkey is built from the
 * assembly's company and description attributes plus a fixed version string. A property goes to
 * the current-user hive when it carries a UserScopedSettingAttribute, and to the local-machine
 * hive otherwise, so reads and writes for one property hit the same place. Values pass through
 * RegistryAccess in their serialized form.
 */
using System;
using System.Reflection;
using System.Configuration;
using Microsoft.Win32;

namespace PeldaDex.Common
{
    public class RegistrySettingsProvider : SettingsProvider
    {
        private string companyName;
        private string productName;
        private string version;

        public RegistrySettingsProvider() : base()
        {
            var asm = Assembly.GetExecutingAssembly();
            this.companyName = (Attribute.GetCustomAttribute(
                asm, typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute).Company;
            this.productName = (Attribute.GetCustomAttribute(
                asm, typeof(AssemblyDescriptionAttribute)) as AssemblyDescriptionAttribute).Description;
            // Fixed rather than read from the assembly, so the subkey does not follow the assembly
            // version.
            this.version = "2.0";
        }

        public override string ApplicationName
        {
            get { return this.productName; }
            set { /* do nothing for the time being */ }
        }

        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection col)
        {
            // The provider registers under the product name, not the name passed in.
            base.Initialize(this.ApplicationName, col);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            // create a collection big enough to hold all settings
            SettingsPropertyValueCollection ret = new SettingsPropertyValueCollection();

            // iterate over provided collection
            foreach (SettingsProperty property in collection)
            {
                // create new settings property
                SettingsPropertyValue value = new SettingsPropertyValue(property);
                value.IsDirty = false;
                // A missing key or value gives null as the serialized value. Setting IsDirty to
                // false marks the fresh read as unchanged, so SetPropertyValues will not write it
                // back.
                value.SerializedValue = RegistryAccess.GetValue(this.GetHive(property), this.GetSubKeyPath(), property.Name);

                // add to return collection
                ret.Add(value);
            }

            return ret;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            // foreach setting to update
            foreach (SettingsPropertyValue value in collection)
            {
                // only handle it if it's dirty
                if (value.IsDirty)
                {
                    RegistryAccess.SetValue(this.GetHive(value.Property), this.GetSubKeyPath(), value.Name, value.SerializedValue);
                }
            }
        }

        private RegistryHive GetHive(SettingsProperty prop)
        {
            return (this.IsUserScoped(prop) ? RegistryHive.CurrentUser : RegistryHive.LocalMachine);
        }

        private bool IsUserScoped(SettingsProperty prop)
        {
            foreach (System.Collections.DictionaryEntry attrib in prop.Attributes)
            {
                Attribute attr = (Attribute)attrib.Value;
                // Uses an exact type comparison, so a subclass of UserScopedSettingAttribute is
                // not counted and the property falls to LocalMachine.
                if (attr.GetType() == typeof(UserScopedSettingAttribute)) return true;
            }
            return false;
        }

        private string GetSubKeyPath()
        {
            // Example: company "C" and description "P" give Software\C\P\2.0.
            return "Software\\" + this.companyName + "\\" + this.productName + "\\" + this.version;
        }
    }
}
