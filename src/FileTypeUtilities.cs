using System;
using System.Collections.Generic;
using System.Reflection;

namespace PeldaDex.Common
{
    /// <summary>
    /// Utility methods for performing common actions on document versions.
    /// </summary>
    public static class FileTypeUtilities
    {
        #region Static Methods

        /// <summary>
        /// Returns the type of file with the given extension
        /// </summary>
        /// <param name="extension">A file extension</param>
        /// <returns>The file type associated with the given extension</returns>
        public static FileType? GetFileTypeForExtension(string extension)
        {
            // A leading dot is optional, so ".doc" and "doc" match the same type. A null extension
            // matches only an attribute whose extension is also null.
            if (extension != null && extension.StartsWith("."))
            {
                extension = extension.Substring(1);
            }

            // GetFields also returns the enum's special instance field. It has no attributes, so
            // it never matches.
            foreach (FieldInfo fieldInfo in typeof(FileType).GetFields())
            {
                foreach (Attribute attribute in Attribute.GetCustomAttributes(fieldInfo, typeof (FileExtensionAttribute)))
                {
                    FileExtensionAttribute fileExtensionAttribute = (FileExtensionAttribute) attribute;
                    // The comparison ignores case. The first field in declaration order wins if
                    // extensions are repeated.
                    if (String.Compare(fileExtensionAttribute.Extension, extension, true) == 0)
                        return (FileType) fieldInfo.GetValue(null);
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieves the FileType corresponding to the given ContentType
        /// </summary>
        /// <param name="contentType">A content type to get the FileType of</param>
        /// <returns>The corresponding FileType</returns>
        public static FileType GetFileTypeForContentType(string contentType)
        {
            foreach (FieldInfo fieldInfo in typeof(FileType).GetFields())
            {
                foreach (Attribute attribute in Attribute.GetCustomAttributes(fieldInfo, typeof (ContentTypeAttribute)))
                {
                    ContentTypeAttribute contentTypeAttribute = (ContentTypeAttribute) attribute;
                    // Unlike extensions, content types are compared exactly, with case counting.
                    if (contentTypeAttribute.ContentType == contentType)
                        return (FileType) fieldInfo.GetValue(null);
                }
            }

            // Unlike GetFileTypeForExtension, an unknown value throws here instead of returning
            // null.
            throw new ArgumentException("No FileType found for " + contentType);
        }

        /// <summary>
        /// Retrieves all extensions that map to this FileType
        /// </summary>
        /// <param name="fileType">A FileType to get extensions for</param>
        /// <returns>The extensions for that file type</returns>
        public static IEnumerable<string> GetExtensions(FileType fileType)
        {
            // A value that is not a single named enum member makes GetField return null, and the
            // next call then throws.
            FieldInfo fieldInfo = typeof (FileType).GetField(fileType.ToString());
            FileExtensionAttribute[] fileExtensionAttribute = (FileExtensionAttribute[])Attribute.GetCustomAttributes(fieldInfo, typeof(FileExtensionAttribute));
            List<string> list = new List<string>();
            for (int i = 0; i < fileExtensionAttribute.Length; i++)
            {
                list.Add(fileExtensionAttribute[i].Extension);
            }
            return list;
        }

        /// <summary>
        /// Returns the HTTP Content Type associated with the given Google FileType
        /// </summary>
        /// <param name="fileType">A Google file type to get the content type for</param>
        /// <returns>The Content Type attribute for that file type</returns>
        public static string GetContentType(FileType fileType)
        {
            FieldInfo fieldInfo = typeof (FileType).GetField(fileType.ToString());
            ContentTypeAttribute contentTypeAttribute = (ContentTypeAttribute) Attribute.GetCustomAttribute(fieldInfo, typeof (ContentTypeAttribute));
            // Throws NullReferenceException if the type has no ContentTypeAttribute.
            return contentTypeAttribute.ContentType;            
        }

        /// <summary>
        /// Returns all the HTTP Content Type associated with the given Google FileTypes
        /// </summary>
        /// <param name="fileTypes">A group of Google file types to get the content types for</param>
        /// <returns>The Content Type attributes for those file types</returns>
        public static IEnumerable<string> GetContentTypes(IEnumerable<FileType> fileTypes)
        {
            // Results stay in input order. A failure on any one type aborts the whole call.
            List<string> types = new List<string>();
            foreach (FileType fileType in fileTypes)
            {
                types.Add(GetContentType(fileType));
            }
            return types;
        }

        /// <summary>
        /// Retrieves all FileTypes supported by a given Office application
        /// </summary>
        /// <param name="app">An Office application to get FileTypes for</param>
        /// <param name="includeOpenXmlExtensions">Whether to include OpenXML file types (filtered out by default)</param>
        /// <returns>A collection of FileTypes the application type supports</returns>
        public static IEnumerable<FileType> GetFileTypes(OfficeApplication app, bool includeOpenXmlExtensions)
        {
            FieldInfo fieldInfo = typeof (OfficeApplication).GetField(app.ToString());
            List<FileType> fileTypes = new List<FileType>();
            FileTypeAttribute[] fileTypeAttributes = (FileTypeAttribute[]) Attribute.GetCustomAttributes(fieldInfo, typeof (FileTypeAttribute));
            foreach (FileTypeAttribute fileType in fileTypeAttributes)
            {
                if (includeOpenXmlExtensions || !IsOpenXml(fileType.FileType))
                    fileTypes.Add(fileType.FileType);
            }
            return fileTypes;
        }

        /// <summary>
        /// Determines whether this FileType is an OpenXml type
        /// </summary>
        /// <param name="fileType">A FileType to check</param>
        /// <returns>If the type is an OpenXML file type</returns>
        public static bool IsOpenXml(FileType fileType)
        {
            FieldInfo fieldInfo = typeof(FileType).GetField(fileType.ToString());
            return Attribute.GetCustomAttribute(fieldInfo, typeof(IsOpenXmlAttribute)) != null;
        }

        /// <summary>
        /// Retrieves the telemetry FileType for the given internal FileType
        /// </summary>
        /// <param name="fileType">Internal FileType to find telemetry FileType for</param>
        /// <returns>The corresponding telemetry file type</returns>
        public static CloudConnectTelemetry.Office.FileType GetTelemetryType(FileType fileType)
        {
            FieldInfo fieldInfo = typeof(FileType).GetField(fileType.ToString());
            TelemetryValueAttribute attribute = (TelemetryValueAttribute) Attribute.GetCustomAttribute(fieldInfo, typeof (TelemetryValueAttribute));
            // Types without the attribute map to UNKNOWN instead of throwing.
            return attribute == null ? CloudConnectTelemetry.Office.FileType.TELEMETRY_FILE_TYPE_UNKNOWN : attribute.TelemetryFileType;
        }
        #endregion
    }

    #region Attribute types
    /// <summary>
    /// Attribute to identify a file extension
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FileExtensionAttribute : Attribute
    {
        public FileExtensionAttribute(string extension)
        {
            Extension = extension;
        }

        public string Extension { get; private set; }
    }
    
    /// <summary>
    /// Attribute to identify an HTTP ContentType
    /// </summary>
    public class ContentTypeAttribute : Attribute
    {
        public ContentTypeAttribute(string contentType)
        {
            ContentType = contentType;
        }

        public string ContentType { get; private set; }
    }

    /// <summary>
    /// Attribute to identify the corresponding telemetry FileType type
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TelemetryValueAttribute : Attribute
    {
        public TelemetryValueAttribute(CloudConnectTelemetry.Office.FileType telemetryFileType)
        {
            TelemetryFileType = telemetryFileType;
        }

        public CloudConnectTelemetry.Office.FileType TelemetryFileType { get; private set; }
    }

    /// <summary>
    /// Attribute to identify whether the File Type is an OpenXML type
    /// </summary>
    public class IsOpenXmlAttribute : Attribute
    {
    }

    /// <summary>
    /// Attribute to identify the given office applications that should be identified with a FileType
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FileTypeAttribute : Attribute
    {
        public FileTypeAttribute(FileType fileType)
        {
            FileType = fileType;
        }

        public FileType FileType { get; private set; }
    }
    #endregion
}
