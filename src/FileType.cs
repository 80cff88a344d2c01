/*
 * Enumerates Office file types, and attributes tag each one with its file extensions, its content
 * type and its telemetry value. The OpenXml formats also carry IsOpenXml. Members take implicit
 * values from zero in declaration order, so inserting or reordering members changes the numbers of
 * the later ones. OfficeApplication groups these members by application through its FileType
 * attributes.
 */
namespace PeldaDex.Common
{
    public enum FileType
    {
        /// <summary>
        /// The doc entry has no IsOpenXml attribute, and neither do ExcelSpreadsheet and
        /// PowerPointPresentation; every other entry carries it.
        /// </summary>
        [FileExtension("doc")]
        [ContentType("application/msword")]
        [TelemetryValue(CloudConnectTelemetry.Office.FileType.WordDocument)]
        WordDocument,

        /// <summary>
        /// Each OpenXml entry pairs one extension with one content type.
        /// </summary>
        [FileExtension("docx")]
        [ContentType("application/vnd.openxmlformats-officedocument.wordprocessingml.document")]
        [TelemetryValue(CloudConnectTelemetry.Office.FileType.WordDocumentOpenXml)]
        [IsOpenXml]
        WordDocumentOpenXml,

        [FileExtension("dotx")]
        [ContentType("application/vnd.openxmlformats-officedocument.wordprocessingml.template")]
        [TelemetryValue(CloudConnectTelemetry.Office.FileType.WordDocumentTemplateOpenXml)]
        [IsOpenXml]
        WordDocumentTemplateOpenXml,

        /// <summary>
        /// Macro-enabled types use content types ending in macroEnabled.12 rather than the
        /// openxmlformats ones.
        /// </summary>
        [FileExtension("docm")]
        [ContentType("application/vnd.ms-word.document.macroEnabled.12")]
        [TelemetryValue(CloudConnectTelemetry.Office.FileType.WordMacroEnabledDocumentOpenXml)]
        [IsOpenXml]
        WordMacroEnabledDocumentOpenXml,

        /// <summary>
        /// Two extensions share this one type, so both xls and xlt map to ExcelSpreadsheet and to
        /// the single ms-excel content type.
        /// </summary>
        [FileExtension("xls")]
        [FileExtension("xlt")]
        [ContentType("application/vnd.ms-excel")]
        [TelemetryValue(CloudConnectTelemetry.Office.FileType.ExcelSpreadsheet)]
        ExcelSpreadsheet,

        [FileExtension("xlsx")]
        [ContentType("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")]
        [TelemetryValue(CloudConnectTelemetry.Office.FileType.ExcelSpreadsheetOpenXml)]
        [IsOpenXml]
        ExcelSpreadsheetOpenXml,

        [FileExtension("xlsm")]
        [ContentType("application/vnd.ms-excel.sheet.macroEnabled.12")]
        [TelemetryValue(CloudConnectTelemetry.Office.FileType.ExcelSpreadsheetMacroEnabledOpenXml)]
        [IsOpenXml]
        ExcelSpreadsheetMacroEnabledOpenXml,

        /// <summary>
        /// Three extensions, ppt, pot and pps, share this type and the one ms-powerpoint content
        /// type.
        /// </summary>
        [FileExtension("ppt")]
        [FileExtension("pot")]
        [FileExtension("pps")]
        [ContentType("application/vnd.ms-powerpoint")]
        [TelemetryValue(CloudConnectTelemetry.Office.FileType.PowerPointPresentation)]
        PowerPointPresentation,

        [FileExtension("pptx")]
        [ContentType("application/vnd.openxmlformats-officedocument.presentationml.presentation")]
        [TelemetryValue(CloudConnectTelemetry.Office.FileType.PowerPointPresentationOpenXml)]
        [IsOpenXml]
        PowerPointPresentationOpenXml,

        [FileExtension("potx")]
        [ContentType("application/vnd.openxmlformats-officedocument.presentationml.template")]
        [TelemetryValue(CloudConnectTelemetry.Office.FileType.PowerPointTemplateOpenXml)]
        [IsOpenXml]
        PowerPointTemplateOpenXml,

        /// <summary>
        /// This name spells Slideshow, while PowerPointSlideShowMacroEnabledOpenXml spells
        /// SlideShow; OfficeApplication refers to both by these exact names.
        /// </summary>
        [FileExtension("ppsx")]
        [ContentType("application/vnd.openxmlformats-officedocument.presentationml.slideshow")]
        [TelemetryValue(CloudConnectTelemetry.Office.FileType.PowerPointSlideshowOpenXml)]
        [IsOpenXml]
        PowerPointSlideshowOpenXml,

        [FileExtension("pptm")]
        [ContentType("application/vnd.ms-powerpoint.presentation.macroEnabled.12")]
        [TelemetryValue(CloudConnectTelemetry.Office.FileType.PowerPointPresentationMacroEnabledOpenXml)]
        [IsOpenXml]
        PowerPointPresentationMacroEnabledOpenXml,

        [FileExtension("potm")]
        [ContentType("application/vnd.ms-powerpoint.template.macroEnabled.12")]
        [TelemetryValue(CloudConnectTelemetry.Office.FileType.PowerPointTemplateMacroEnabledOpenXml)]
        [IsOpenXml]
        PowerPointTemplateMacroEnabledOpenXml,

        [FileExtension("ppsm")]
        [ContentType("application/vnd.ms-powerpoint.slideshow.macroEnabled.12")]
        [TelemetryValue(CloudConnectTelemetry.Office.FileType.PowerPointSlideShowMacroEnabledOpenXml)]
        [IsOpenXml]
        PowerPointSlideShowMacroEnabledOpenXml,
    }
}
