/*
 * Lists the file types telemetry can record, each with an explicit value instead of one taken from
 * declaration order, so reordering the members changes no value.
 */
namespace CloudConnectTelemetry.Office
{
    /// <summary>
    /// The file types telemetry records; PeldaDex.Common.FileType maps onto them.
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// The zero value, which is also what default(FileType) gives, so a field that was never
        /// set reads as unknown.
        /// </summary>
        TELEMETRY_FILE_TYPE_UNKNOWN = 0,
        WordDocument = 1,
        WordDocumentOpenXml = 2,
        WordDocumentTemplateOpenXml = 3,
        WordMacroEnabledDocumentOpenXml = 4,
        ExcelSpreadsheet = 5,
        ExcelSpreadsheetOpenXml = 6,
        ExcelSpreadsheetMacroEnabledOpenXml = 7,
        PowerPointPresentation = 8,
        PowerPointPresentationOpenXml = 9,
        PowerPointTemplateOpenXml = 10,
        PowerPointSlideshowOpenXml = 11,
        PowerPointPresentationMacroEnabledOpenXml = 12,
        PowerPointTemplateMacroEnabledOpenXml = 13,
        PowerPointSlideShowMacroEnabledOpenXml = 14
    }
}
