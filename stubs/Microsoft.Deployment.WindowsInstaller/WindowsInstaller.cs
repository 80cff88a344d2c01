// Stand-in for the Windows Installer API (Microsoft.Deployment.WindowsInstaller), which only calls
// into Windows Installer itself (msi.dll). It holds just what RegistryConfigurator uses: the host
// that runs a custom action makes the Session and reads back its properties.
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// Marks a method that the installer calls as a custom action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    /// <summary>
    /// What a custom action tells the installer.
    /// </summary>
    public enum ActionResult
    {
        Success = 0
    }

    /// <summary>
    /// An installer session's properties. A property never set reads as the empty string, as
    /// Windows Installer answers.
    /// </summary>
    public class Session
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public string this[string property]
        {
            get
            {
                string value;
                return properties.TryGetValue(property, out value) ? value : string.Empty;
            }
            set { properties[property] = value; }
        }
    }
}
