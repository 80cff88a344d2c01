namespace PeldaDex.Common {
  using System;
  using System.Runtime.InteropServices;
  using System.Text;

  using Microsoft.Win32;

  /// <summary>
  /// Read access to the registry, which (being unmanaged code), takes a fair few swing doo dah's.
  /// </summary>
  class Win32Registry {
    #region Constants and Enumerations
    private const int REG_SZ = 1;
    private const int REG_DWORD = 4;

    /// <summary>
    /// These are the predefined root handle values from the Win32 API. Only CurrentUser and
    /// LocalMachine are mapped in GetKey.
    /// </summary>
    private static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
    private static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);

    private enum RegistryRights {
      ReadKey = 131097,
      WriteKey = 131078
    }

    public enum RegWow64Options {
      None = 0,
      /// <summary>
      /// KEY_WOW64_64KEY and KEY_WOW64_32KEY choose the 64-bit or 32-bit registry view regardless
      /// of the bitness of this process. They are combined with the access rights.
      /// </summary>
      KEY_WOW64_64KEY = 0x0100,
      KEY_WOW64_32KEY = 0x0200
    }
    #endregion

    #region Method Declarations
    [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
    private static extern int RegOpenKeyEx(UIntPtr hKey,
                                           string subKey,
                                           int ulOptions,
                                           int samDesired,
                                           out UIntPtr hkResult);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int RegQueryValueEx(UIntPtr hKey,
                                              string lpValueName,
                                              int lpReserved,
                                              out uint lpType,
                                              StringBuilder lpData,
                                              ref uint lpcbData);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int RegQueryValueEx(UIntPtr hKey,
                                              string lpValueName,
                                              int lpReserved,
                                              out uint lpType,
                                              ref Int32 lpData,
                                              ref uint lpcbData);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern int RegCloseKey(
        UIntPtr hKey);

    // CAUTION!!!! Make sure you have write rights to the key before you use this export
    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern int RegSetValueEx(UIntPtr hKey,
                                            String lpValueName,
                                            int lpReserved,
                                            RegistryValueKind dwType,
                                            String lpData,
                                            int cbData);
    #endregion

    /// <summary>
    /// Get a value from a registry key, or throw if the value is the wrong format.
    /// </summary>
    /// <param name="root">the root of the registry (hive) to retrieve from</param>
    /// <param name="keyname">the name of key, relative to hive root</param>
    /// <param name="valueName">the value</param>
    /// <returns>teh value, or null if not found</returns>
    public static object GetValue(RegistryHive root, string keyname, string valueName,
                                  RegWow64Options wowOptions) {
      UIntPtr key = GetKey(root, keyname, RegistryRights.ReadKey, wowOptions);
      uint registryType;

      // A zero handle means the key could not be opened, and GetValue returns null.
      if (key != UIntPtr.Zero) {
        try {
          // Figure out the size of buffer needed.
          uint dataSize = 0;
          // The first query passes no buffer and only gets the type and byte size. A missing value
          // makes it return nonzero, which falls through to null.
          if (RegQueryValueEx(key, valueName, 0, out registryType, null, ref dataSize) == 0) {
            // Now get the data depending on the data type.
            switch (registryType) {
              case REG_SZ:
                // Fill that size.
                var stringData = new StringBuilder((int)dataSize);
                RegQueryValueEx(key, valueName, 0, out registryType, stringData, ref dataSize);
                return stringData.ToString();
              case REG_DWORD:
                // Pick up the int.
                Int32 intData = 0;
                // The result code of this second read is not checked. The value returned is
                // whatever was placed in intData.
                RegQueryValueEx(key, valueName, 0, out registryType, ref intData, ref dataSize);
                return intData;
              default:
                // Value types other than REG_SZ and REG_DWORD throw. The finally block still
                // closes the key.
                throw new Exception(string.Format("Cannot parse registry value of type {0}", registryType));
            }
          }
        } finally {
          // Closed on every path, including the throw for an unsupported type.
          RegCloseKey(key);
        }
      }

      return null;
    }

    private static UIntPtr GetKey(RegistryHive root, string keyName, RegistryRights rights,
                                  RegWow64Options wowOptions) {
      UIntPtr openedKey = UIntPtr.Zero;
      UIntPtr rootKey = UIntPtr.Zero;

      switch (root) {
        case RegistryHive.CurrentUser:
          rootKey = HKEY_CURRENT_USER;
          break;
        case RegistryHive.LocalMachine:
          rootKey = HKEY_LOCAL_MACHINE;
          break;
        default:
          throw new ArgumentException(string.Format("No mapping for root {0}", root));
      }

      if (RegOpenKeyEx(rootKey, keyName, 0, (int)wowOptions | (int)rights, out openedKey) == 0) {
        return openedKey;
      } else {
        return UIntPtr.Zero;
      }
    }
  }
}
