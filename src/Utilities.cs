/*
 * Static helpers for retrying a delegate with a sleep between failures, MD5 hashing into bytes or
 * uppercase hex, choosing free temp file names and copying to them, best-effort deletion, and
 * checks for bitness, signed builds and OS version. Every retry overload ends in the
 * three-argument generic RetryDelegate. The Action overload wraps its action in a function that
 * returns zero. Hashing a file by name reads only a temporary copy, which is deleted afterwards.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using PeldaDex.Common.Properties;

namespace PeldaDex.Common
{
    public class Utilities
    {
        /// <summary>
        /// This is the sleep in milliseconds between attempts. With DefaultAttempts, a call that
        /// always fails sleeps four times, 20 ms in all, before the fifth failure is rethrown.
        /// </summary>
        public const int DefaultDelay = 5;
        public const int DefaultAttempts = 5;
        /// <summary>
        /// CopyToTempFile holds this lock so that, within this process, two callers cannot pick the
        /// same free name between the existence check and the copy.
        /// </summary>
        public static readonly object TemporaryFileLock = new object();

        private static bool? productionBuild;

        #region OfficeVersion related.

        public static int ApplicationBitness
        {
            // IntPtr is 8 bytes in a 64-bit process, so this reports the bitness of the process,
            // not of the OS.
            get { return IntPtr.Size == 8 ? 64 : 32; }
        }

        #endregion //OfficeVersion related.

        #region Retry delegate / action implementation.

        public static T RetryDelegate<T>(CommonTypes.Func<T> func)
        {
            return RetryDelegate(func, DefaultAttempts, DefaultDelay);
        }

        public static T RetryDelegate<T>(CommonTypes.Func<T> func, int maxAttempts)
        {
            return RetryDelegate(func, maxAttempts, DefaultDelay);
        }

        public static void RetryDelegate(CommonTypes.Action action, int maxAttempts, int delay)
        {
            RetryDelegate(() =>
                              {
                                  action();
                                  return 0;
                              }, maxAttempts, delay);
        }

        /// <summary>
        /// A null func returns default(T) without any attempt. Each exception is followed by a
        /// sleep of delay ms. With maxAttempts 3, attempts 1 and 2 fail and sleep, and the third
        /// failure is rethrown. A maxAttempts of zero or less retries until func succeeds.
        /// </summary>
        public static T RetryDelegate<T>(CommonTypes.Func<T> func, int maxAttempts, int delay)
        {
            if (func == null)
                return default(T);

            for (int attempt = 1; attempt <= maxAttempts || maxAttempts <= 0 /* Infinite */; attempt++)
            {
                try
                {
                    return func();
                }
                catch
                {
                    // The bare throw rethrows the last exception with its original stack trace.
                    if (maxAttempts > 0 && attempt >= maxAttempts)
                        throw;
                    Thread.Sleep(delay);
                }
            }

            return default(T);
        }

        #endregion //Retry delegate / action implementation.

        public static DateTime ToLocalDateTime(DateTime d)
        {
            // Only Utc values are converted; Local and Unspecified values come back unchanged.
            return d.Kind == DateTimeKind.Utc ? TimeZone.CurrentTimeZone.ToLocalTime(d) : d;
        }

        #region Hashing.

        public static string ConvertByteArrayToString(byte[] hash)
        {
            // BitConverter yields text such as "0A-FF", and removing the dashes gives "0AFF", two
            // hex characters per byte.
            return BitConverter.ToString(hash).ToUpper().Replace("-", "");
        }

        public static string GetHashAsString(Stream stream)
        {
            return ConvertByteArrayToString(GetHash(stream));
        }

        public static string GetHashAsString(byte[] bytes)
        {
            return ConvertByteArrayToString(GetHash(bytes));
        }

        public static byte[] GetHash(Stream stream)
        {
            using (HashAlgorithm hasher = new MD5CryptoServiceProvider())
            {
                // Hashes from the stream's current position to its end, then hands the stream to
                // StreamUtilities.SafeClose before returning.
                byte[] result = hasher.ComputeHash(stream);
                StreamUtilities.SafeClose(stream);
                return result;
            }
        }

        public static byte[] GetHash(string fileName)
        {
            // The copy is made before the try, so a failed copy propagates without cleanup. The
            // finally deletes the copy whether or not hashing succeeds.
            string temporaryFile = CopyToTempFile(fileName);
            try
            {
                using (Stream fileData = new FileStream(temporaryFile, FileMode.OpenOrCreate))
                {
                    using (HashAlgorithm hasher = new MD5CryptoServiceProvider())
                    {
                        byte[] result = hasher.ComputeHash(fileData);
                        StreamUtilities.SafeClose(fileData);
                        return result;
                    }
                }
            }
            finally
            {
                SafeDelete(temporaryFile);
            }
        }

        public static byte[] GetHash(byte[] bytes)
        {
            using (HashAlgorithm hasher = new MD5CryptoServiceProvider())
            {
                return hasher.ComputeHash(bytes);
            }
        }

        public static byte[] GetHash(params object[] args)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);

            foreach (object arg in args)
            {
                // Convert.ToString turns null into an empty string and formats numbers with the
                // current culture. BinaryWriter prefixes each string with its length, so ("ab",
                // "c") and ("a", "bc") hash differently.
                bw.Write(Convert.ToString(arg));
            }

            var msHasher = new MemoryStream(ms.ToArray());
            return new MD5CryptoServiceProvider().ComputeHash(msHasher);
        }

        #endregion //Hashing.

        public static bool StringEqualsAny(string valueToCompare, params string[] args)
        {
            if (args == null) return false;
            foreach (var arg in args)
            {
                // The comparison is culture-invariant and case-insensitive, and a null
                // valueToCompare matches a null element.
                if (string.Equals(valueToCompare, arg, StringComparison.InvariantCultureIgnoreCase)) return true;
            }
            return false;
        }


        public static void TransferStream(Stream source, Stream target)
        {
            var buf = new byte[4096];
            int len;
            // Copies in 4096-byte chunks until Read returns 0. Afterwards the target is flushed
            // and both streams are closed.
            while ((len = source.Read(buf, 0, buf.Length)) != 0)
            {
                target.Write(buf, 0, len);

            }
            target.Flush();
            target.Close();
            source.Close();
        }

        public static string FormatTempFilename(string filename)
        {
            var ticks = DateTime.Now.Ticks;
            var rnd = new Random().Next(1000000);

            // Produces "gtmp-<ticks>-<random 0..999999>-<filename>", where the tick count and
            // random number make clashes unlikely.
            return String.Format("gtmp-{0}-{1}-{2}", ticks, rnd, filename);
        }

        public static string GetTemporaryFilename(string filename)
        {
            return GetUniqueFilename(filename, Path.GetTempPath());
        }

        public static string GetUniqueFilename(string filename, string folder)
        {
            filename = filename ?? "gtmp.tmp";

            string fileName = Path.Combine(folder, filename);

            // When the name is taken, numbered names are tried from 2 upward: for an existing
            // a.docx, a (2).docx, then a (3).docx. A null filename starts from gtmp.tmp.
            for (int i = 2; File.Exists(fileName); i++)
                fileName = Path.Combine(folder, String.Format("{0} ({1}){2}",
                                            Path.GetFileNameWithoutExtension(filename), i, Path.GetExtension(filename)));
            return fileName;
        }

        public static string NormalizeFilenameByExtension(string fileName, string extension)
        {
            // Path.GetExtension includes the dot, so the extension must carry it to match. With
            // ".docx", report.DOCX comes back as is and report.txt becomes report.docx.
            return string.Equals(Path.GetExtension(fileName), extension, StringComparison.InvariantCultureIgnoreCase) ? fileName : Path.ChangeExtension(fileName, extension);
        }

        public static void SafeDelete(string path)
        {
            if (path == null)
                return;

            // Directories are removed with their contents. Any exception is swallowed, so a failed
            // delete leaves the item in place without notice.
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                else
                {
                    File.Delete(path);
                }
            }
            catch
            {
            }
        }

        public static string CopyToTempFile(string filename)
        {
            lock (TemporaryFileLock)
            {
                string tempFile = GetTemporaryFilename(filename);
                File.Delete(tempFile);
                File.Copy(filename, tempFile, true);
                return tempFile;
            }
        }

        /// <summary>
        /// A safe IDisposable that allows you to wrap an action with a using statement.
        /// Please keep the inputs lightweight so that it can be quick! (e.g. use a closure or fully qualified
        /// function)
        /// </summary>
        public class Disposable : IDisposable
        {
            /// <summary>
            /// The action runs each time Dispose is called; a null action makes Dispose do nothing.
            /// </summary>
            private readonly CommonTypes.Action d;

            public Disposable(CommonTypes.Action d)
            {
                this.d = d;
            }

            public void Dispose()
            {
                if (d != null)
                    d();
            }

        }

        public static void ThrowIfNull(object obj, string name)
        {
            if (ReferenceEquals(obj, null))
                throw new ArgumentNullException(name);
        }

        public static bool IsProductionBuild
        {
            get
            {
                if (CommonSettings.Default.ProductionBuildOverride) return true;
                if (!productionBuild.HasValue)
                {
                    try
                    {
                        var gatewayDll = System.Reflection.Assembly.GetExecutingAssembly();
                        // This throws when the executing assembly's file has no Authenticode
                        // signature, and the catch records that case as not production. Either
                        // result is cached for the process.
                        X509Certificate.CreateFromSignedFile(gatewayDll.Location);

                        // build is read only, so if it has a signed build, we're done.
                        productionBuild = true;
                    }
                    catch
                    {
                        productionBuild = false;
                    }

                }

                return productionBuild.GetValueOrDefault();
            }
        }

        public static bool IsOsWindowsXp
        {
            get
            {
                // Major version 5 also covers Windows 2000 and Windows Server 2003.
                return Environment.OSVersion.Version.Major == 5;
            }
        }
    }   
}
