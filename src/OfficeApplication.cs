/*
 * The Office applications, each tagged with FileType attributes that name the file types belonging
 * to it.
 */
namespace PeldaDex.Common
{
    public enum OfficeApplication
    {
        /// <summary>
        /// Word lists four types, Excel three and PowerPoint seven, so every FileType member
        /// appears under exactly one application; the attribute order differs from FileType's.
        /// </summary>
        [FileType(FileType.WordMacroEnabledDocumentOpenXml)]
        [FileType(FileType.WordDocumentTemplateOpenXml)]
        [FileType(FileType.WordDocument)]
        [FileType(FileType.WordDocumentOpenXml)]
        Word, 

        [FileType(FileType.ExcelSpreadsheet)]
        [FileType(FileType.ExcelSpreadsheetOpenXml)]
        [FileType(FileType.ExcelSpreadsheetMacroEnabledOpenXml)]
        Excel,

        [FileType(FileType.PowerPointPresentation)]
        [FileType(FileType.PowerPointPresentationOpenXml)]
        [FileType(FileType.PowerPointPresentationMacroEnabledOpenXml)]
        [FileType(FileType.PowerPointSlideshowOpenXml)]
        [FileType(FileType.PowerPointSlideShowMacroEnabledOpenXml)]
        [FileType(FileType.PowerPointTemplateOpenXml)]
        [FileType(FileType.PowerPointTemplateMacroEnabledOpenXml)]
        PowerPoint
    }
}
