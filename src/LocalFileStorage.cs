using System;
using System.IO;

namespace PeldaDex.Common
{
    /// <summary>
    /// Wrapper around the Local File System to provide utility methods for access to the various Connect API Directories
    /// </summary>
    public class LocalFileStorage
    {
        #region Constants

        // Keys
        public const string LocalStorageRootDirectory = @"Google\Connect";

        #endregion

        #region Static methods

        /// <summary>
        /// Get the real path on the file system for the given directory and filename.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="file">The file name.</param>
        /// <returns>The real path on for the file on the file system.</returns>
        public static String GetRealPath(String directory, String file)
        {
            // Creates the directory as a side effect, but never creates the file.
            return Path.Combine(GetDirectory(directory), file);

        }

        /// <summary>
        /// Gets the real path on the file system for the directory.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <returns></returns>
        public static string GetDirectory(string directory)
        {
            // A rooted directory argument makes Path.Combine ignore the root path.
            string path = Path.Combine(GetRootPath(), directory);
            
            if (!Directory.Exists(path))
            {
                // CreateDirectory succeeds if the directory already exists, so a race between two
                // callers is harmless here.
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// Get the root directory path under the local ApplicationData directory (e.g. "C:\Documents and Settings\username\Local Settings\Google\Connect\").
        /// Create the directory if it doesn't exist.
        /// </summary>
        /// <returns></returns>
        public static string GetRootPath()
        {
            // This is a per-user local folder. Each call resolves it again and creates the root
            // directory if it is missing.
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            
            string path = Path.Combine(appDataFolder, LocalStorageRootDirectory);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        #endregion
    }
}
