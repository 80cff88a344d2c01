/*
 * Checks and, where needed, rewrites per-user registry values for three applications at a given
 * major version. It runs either for a caller-selected set of OfficeRegistryChange flags through
 * CheckSettings, or from an installer custom action. The Word check clears the low four bits of
 * one byte in a binary Settings value, with the byte index picked by version. The Excel and
 * PowerPoint checks force the AccessVBOM value to 1. Each check returns true only when it wrote to
 * the registry.
 */
using System;


using Microsoft.Win32;
using Microsoft.Deployment.WindowsInstaller;
using System.Globalization;

namespace PeldaDex.Common
{
    public class RegistryConfigurator
    {
        /// <summary>
        /// The {0:0.0} format turns an integer version such as 12 into "12.0" in the key path;
        /// callers use the invariant culture so the decimal point stays a period.
        /// </summary>
        public const string WORD_SETTINGS_LOCATION = @"SOFTWARE\Microsoft\Office\{0:0.0}\Word\Data";
        public const string EXCEL_VBOM_LOCATION = @"Software\Microsoft\Office\{0:0.0}\Excel\Security";
        public const string POWERPOINT_VBOM_LOCATION = @"Software\Microsoft\Office\{0:0.0}\PowerPoint\Security";
        

        public static OfficeRegistryChange CheckSettings(OfficeRegistryChange check, int version)
        {
            OfficeRegistryChange settingsRepaired = OfficeRegistryChange.None;
            try
            {
                // The && short-circuits, so an application whose flag is absent from check is
                // never read or written.
                bool repairedWord = ((check & OfficeRegistryChange.Word) == OfficeRegistryChange.Word)
                    && CheckWordSettings(version);
                settingsRepaired |= (repairedWord ? OfficeRegistryChange.Word : OfficeRegistryChange.None);

                bool repairedExcel = ((check & OfficeRegistryChange.Excel) == OfficeRegistryChange.Excel)
                    && CheckExcelSettings(version);
                settingsRepaired |= (repairedExcel ? OfficeRegistryChange.Excel : OfficeRegistryChange.None);

                bool repairedPower = ((check & OfficeRegistryChange.PowerPoint) == OfficeRegistryChange.PowerPoint)
                    && CheckPowerPointSettings(version);
                settingsRepaired |= (repairedPower ? OfficeRegistryChange.PowerPoint : OfficeRegistryChange.None);
            }
            catch (Exception x)
            {
                // The result keeps any flags set before the failure; if the Excel check throws, a
                // Word repair already recorded is still returned.
                CrashReportManager.Instance.ReportUnhandledException(x, false);
            }
            return settingsRepaired;
        }

        /// <summary>
        /// Check comparison settings for Word 2007 and Word 2010
        /// </summary>
        internal static bool CheckWordSettings(int version)
        {
            string keyName = string.Format(CultureInfo.InvariantCulture, WORD_SETTINGS_LOCATION, version);

            object settingsObj = RegistryAccess.GetValue(RegistryHive.CurrentUser, keyName, "Settings");

            byte[] settings = settingsObj as byte[];
            // Only versions 12 and 14 are handled. Any other version, a missing value, or a value
            // not stored as binary returns false without writing. Example: byte 0x3A has low bits
            // 0xA, so it is rewritten as 0x30.
            if (version == 12 && settings != null && (settings[673] & 15) > 0)
            {
                settings[673] = (byte)(settings[673] & 0xF0);
                // The whole array is written back with only that one byte changed.
                RegistryAccess.SetValue(RegistryHive.CurrentUser, keyName, "Settings", settings);

                Log.Write(LogLevel.Info, "Corrected Word 12 comparison settings");
                return true;
            }
            else if (version == 14 && settings != null && (settings[575] & 15) > 0)
            {
                settings[575] = (byte)(settings[575] & 0xF0);
                RegistryAccess.SetValue(RegistryHive.CurrentUser, keyName, "Settings", settings);

                Log.Write(LogLevel.Info, "Corrected Word 14 comparison settings");
                return true;
            }
            return false;
        }

        internal static bool CheckExcelSettings(int version)
        {
            return CheckVBOMSettings(string.Format(CultureInfo.InvariantCulture, EXCEL_VBOM_LOCATION, version));
        }

        internal static bool CheckPowerPointSettings(int version)
        {
            // Versions below 14 return false without touching the registry.
            if (version >= 14) // powerpoint 2010 is 14
            {
                return CheckVBOMSettings(string.Format(CultureInfo.InvariantCulture, POWERPOINT_VBOM_LOCATION, version));
            }
            return false;
        }

        private static bool CheckVBOMSettings(string location)
        {
            bool repaired = false;

            // A missing value, or one not stored as an int, counts as 0, so anything other than an
            // int 1 is rewritten.
            if ((RegistryAccess.GetValue(RegistryHive.CurrentUser, location, "AccessVBOM") as int? ?? 0) != 1)
            {
                // A boxed int, so RegistryKey.SetValue stores it as a DWORD.
                RegistryAccess.SetValue(RegistryHive.CurrentUser, location, "AccessVBOM", 1);
                Log.Write(LogLevel.Info, string.Format("Corrected VBOM settings in {0}", location));
                repaired = true;
            }

            return repaired;
        }

        #region Installer Action

        /// <summary>
        /// A custom action that checks the Word, Excel and PowerPoint settings
        /// </summary>
        /// <param name="session">An MSI setup Setup object</param>
        [CustomAction]
        public static ActionResult ConfigureRegistry(Session session)
        {
            try
            {
                // The first property that parses wins, so WORDVER decides the version even when
                // EXCELVER or PPTVER is also set.
                int? version = ParseVersion(session["WORDVER"]);
                if (!version.HasValue) version = ParseVersion(session["EXCELVER"]);
                if (!version.HasValue) version = ParseVersion(session["PPTVER"]);
                if (!version.HasValue) // if there's no VER property, still try to correct word if we installed on it
                {                      // happened before during our testing.
                    if (!string.IsNullOrEmpty(session["WORD2010CTR"]) ||
                        !string.IsNullOrEmpty(session["EXCEL2010CTR"]) ||
                        !string.IsNullOrEmpty(session["PPT2010CTR"]))
                    {
                        // Any one non-empty marker property is enough to assume version 14.
                        version = 14;
                    }
                }

                if (version != null)
                {
                    // All three checks run with the same version whichever property supplied it,
                    // and their results are ignored.
                    CheckWordSettings(version.Value);
                    CheckExcelSettings(version.Value);
                    CheckPowerPointSettings(version.Value);
                }
            }
            // We have to catch anything here, else if the installation fails the msi
            // transaction will get rolled back. The exception is stored in a session
            // property instead.
            catch (Exception x)
            {
                session["CR_EXCEPTION"] = x.ToString();
            }

            // Returned on every path, including after an exception.
            return ActionResult.Success;
        }

        public static int? ParseVersion(string ver)
        {
            // Only the text after the last period is converted. "12" has no period, so all of it
            // is used, and "x.14" gives 14. Null, empty or non-numeric text, or a value beyond the
            // Int16 range, throws and yields null.
            try
            {
                // Avoid the InvariantCulture problem with foreign characters
                return Convert.ToInt16(ver.Substring(ver.LastIndexOf('.') + 1));
            }
            catch { }
            return null;
        }
        #endregion
    }
}
