/*
 * Carries the export options for one export run as a flat set of values: target, picture, TIFF,
 * text, Excel, PDF, XHTML, DOCX, PPTX, TTY, file location, verbosity and show-result settings. The
 * constructor takes sixty positional arguments and copies each into the property of the same name,
 * without parsing, range checks or defaults. Afterwards anyone can read the properties, but only
 * code inside the same assembly can write them through the internal setters. Unlike the other JSON
 * models, it carries no attributes hiding it from editor browsing.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    public class ExportAsModel
    {
        /// <summary>
        /// Every argument is positional and most are strings, so swapping two neighbours, such as
        /// pdfUserPassword and pdfOwnerPassword, still compiles; callers must follow this exact
        /// order, which also differs from the order of the assignments below.
        /// </summary>
        public ExportAsModel(string exportTarget, int pictureBitsPerPixel, int resolution,
            int pictureJpegQuality, string pictureFormat, string exportInfinitePage, string exportOnlyTableData,
            string tiffCompressionType, int tiffCompressionQuality, string txtFrameChar, string txtSeparatorChar,
            string txtIgnoreGroupLines, string txtIgnoreHeaderFooterLines, string txtCharset, string xlsWorksheetName,
            int xlsFontScalingPercentage, string xlsShowGridlines, string xlsAllPagesOneSheet, string xlsIgnoreGroupLines,
            int xlsIgnoreHeaderFooterLines, string xlsProtectionProtectSheets, string xlsProtectionProtectSheetsPassword,
            string pdfTitle, string pdfAuthor, string pdfSubject, string pdfKeywords, string pdfConformance,
            string pdfEncryptionEncryptFile, string pdfUserPassword, string pdfOwnerPassword,
            string pdfEncryptionEnablePrinting, string pdfEncryptionEnableChanging, string pdfEncryptionEnableCopying,
            string pdfEncryptionEnableFillingForms, string pdfEncryptionEnableAnnotating, string xhtmlUseSeparateCss,
            string exportAllInOneFile, string xhtmlTitle, int xhtmlToolbarType, string xhtmlUseAdvancedCss,
            string xhtmlFixedHeader, string docxFloatingTableMode, string docxCellScalingPercentageHeight,
            string docxAuthor, string docxTitle, string docxSubject, string docxKeywords,
            string pptxFontScalingPercentage, string pptxAnimation, string ttyEmulation, string ttyAdvanceAfterPrint,
            string exportFile, string exportPath, string exportQuiet, string verbosityText, string verbosityRtf,
            string verbosityTable, string verbosityTableCell, string exportShowResult, string exportShowResultAvailable)
        {
            // Each assignment copies its argument unchanged: a null string stays null, and an int
            // such as a pictureJpegQuality of 150 or a negative resolution is stored as given, so
            // any limits must be enforced by whatever consumes the model.
            ExportTarget = exportTarget;
            PictureBitsPerPixel = pictureBitsPerPixel;
            Resolution = resolution;
            PictureJpegQuality = pictureJpegQuality;
            PictureFormat = pictureFormat;
            ExportInfinitePage = exportInfinitePage;
            ExportOnlyTableData = exportOnlyTableData;
            TiffCompressionQuality = tiffCompressionQuality;
            TiffCompressionType = tiffCompressionType;
            TxtFrameChar = txtFrameChar;
            TxtSeparatorChar = txtSeparatorChar;
            TxtIgnoreGroupLines = txtIgnoreGroupLines;
            TxtIgnoreHeaderFooterLines = txtIgnoreHeaderFooterLines;
            TxtCharset = txtCharset;
            XlsProtectionProtectSheets = xlsProtectionProtectSheets;
            XlsProtectionProtectSheetsPassword = xlsProtectionProtectSheetsPassword;
            XlsAllPagesOneSheet = xlsAllPagesOneSheet;
            XlsFontScalingPercentage = xlsFontScalingPercentage;
            XlsIgnoreGroupLines = xlsIgnoreGroupLines;
            XlsIgnoreHeaderFooterLines = xlsIgnoreHeaderFooterLines;
            XlsShowGridlines = xlsShowGridlines;
            XlsWorksheetName = xlsWorksheetName;
            PdfAuthor = pdfAuthor;
            PdfConformance = pdfConformance;
            PdfEncryptionEnableAnnotating = pdfEncryptionEnableAnnotating;
            PdfEncryptionEnableChanging = pdfEncryptionEnableChanging;
            PdfEncryptionEnableCopying = pdfEncryptionEnableCopying;
            PdfEncryptionEncryptFile = pdfEncryptionEncryptFile;
            PdfEncryptionEnablePrinting = pdfEncryptionEnablePrinting;
            PdfEncryptionEnableFillingForms = pdfEncryptionEnableFillingForms;
            PdfKeywords = pdfKeywords;
            PdfSubject = pdfSubject;
            PdfTitle = pdfTitle;
            PdfUserPassword = pdfUserPassword;
            PdfOwnerPassword = pdfOwnerPassword;
            XhtmlFixedHeader = xhtmlFixedHeader;
            XhtmlTitle = xhtmlTitle;
            XhtmlToolbarType = xhtmlToolbarType;
            XhtmlUseAdvancedCss = xhtmlUseAdvancedCss;
            XhtmlUseSeparateCss = xhtmlUseSeparateCss;
            ExportAllInOneFile = exportAllInOneFile;
            DocxAuthor = docxAuthor;
            DocxCellScalingPercentageHeight = docxCellScalingPercentageHeight;
            DocxFloatingTableMode = docxFloatingTableMode;
            DocxKeywords = docxKeywords;
            DocxSubject = docxSubject;
            DocxTitle = docxTitle;
            PptxAnimation = pptxAnimation;
            PptxFontScalingPercentage = pptxFontScalingPercentage;
            ExportFile = exportFile;
            ExportPath = exportPath;
            ExportQuiet = exportQuiet;
            TtyAdvanceAfterPrint = ttyAdvanceAfterPrint;
            TtyEmulation = ttyEmulation;
            VerbosityRtf = verbosityRtf;
            VerbosityTable = verbosityTable;
            VerbosityTableCell = verbosityTableCell;
            VerbosityText = verbosityText;
            ExportShowResult = exportShowResult;
            ExportShowResultAvailable = exportShowResultAvailable;
        }

        /// <summary>
        /// With internal setters the model is read-only to outside callers, while code in this
        /// assembly can still adjust a value, such as ExportTarget, after construction.
        /// </summary>
        public string ExportTarget
        {
            get; internal set;
        }
        /// <summary>
        /// PictureBitsPerPixel, PictureJpegQuality and Resolution are among the seven int options;
        /// PictureFormat beside them is a string.
        /// </summary>
        public int PictureBitsPerPixel
        {
            get; internal set;
        }
        public int PictureJpegQuality
        {
            get; internal set;
        }
        public int Resolution
        {
            get; internal set;
        }
        public string PictureFormat
        {
            get; internal set;
        }
        /// <summary>
        /// ExportInfinitePage and ExportOnlyTableData are strings rather than bools, so each value
        /// reaches consumers exactly as it was passed and is not interpreted here.
        /// </summary>
        public string ExportInfinitePage
        {
            get; internal set;
        }
        public string ExportOnlyTableData
        {
            get; internal set;
        }
        /// <summary>
        /// TiffCompressionType is a string while TiffCompressionQuality is an int, so the quality
        /// arrives as a number and the type as text.
        /// </summary>
        public string TiffCompressionType
        {
            get; internal set;
        }
        public int TiffCompressionQuality
        {
            get; internal set;
        }
        /// <summary>
        /// The text export options, including the frame and separator characters, are held as
        /// strings, so a multi-character or empty value is kept without trimming or checks.
        /// </summary>
        public string TxtFrameChar
        {
            get; internal set;
        }
        public string TxtSeparatorChar
        {
            get; internal set;
        }
        public string TxtIgnoreGroupLines
        {
            get; internal set;
        }
        public string TxtIgnoreHeaderFooterLines
        {
            get; internal set;
        }
        public string TxtCharset
        {
            get; internal set;
        }
        public string XlsWorksheetName
        {
            get; internal set;
        }
        /// <summary>
        /// XlsFontScalingPercentage is an int, whereas PptxFontScalingPercentage and
        /// DocxCellScalingPercentageHeight are strings, so similar percentage values travel in
        /// different forms.
        /// </summary>
        public int XlsFontScalingPercentage
        {
            get; internal set;
        }
        public string XlsShowGridlines
        {
            get; internal set;
        }
        public string XlsAllPagesOneSheet
        {
            get; internal set;
        }
        public string XlsIgnoreGroupLines
        {
            get; internal set;
        }
        /// <summary>
        /// XlsIgnoreHeaderFooterLines is an int, while TxtIgnoreHeaderFooterLines and
        /// XlsIgnoreGroupLines are strings.
        /// </summary>
        public int XlsIgnoreHeaderFooterLines
        {
            get; internal set;
        }
        public string XlsProtectionProtectSheets
        {
            get; internal set;
        }
        /// <summary>
        /// The sheet protection password is a plain string property, readable by any code holding
        /// the model, like the PDF passwords.
        /// </summary>
        public string XlsProtectionProtectSheetsPassword
        {
            get; internal set;
        }
        public string PdfTitle
        {
            get; internal set;
        }
        public string PdfAuthor
        {
            get; internal set;
        }
        public string PdfSubject
        {
            get; internal set;
        }
        public string PdfKeywords
        {
            get; internal set;
        }
        public string PdfConformance
        {
            get; internal set;
        }
        /// <summary>
        /// PdfEncryptionEncryptFile and the PdfEncryptionEnable options are separate strings;
        /// nothing here ties the permission values or the passwords to whether encryption is
        /// switched on.
        /// </summary>
        public string PdfEncryptionEncryptFile
        {
            get; internal set;
        }
        /// <summary>
        /// PdfUserPassword and PdfOwnerPassword are two distinct strings whose constructor
        /// parameters sit next to each other, user first.
        /// </summary>
        public string PdfUserPassword
        {
            get; internal set;
        }
        public string PdfOwnerPassword
        {
            get; internal set;
        }
        public string PdfEncryptionEnablePrinting
        {
            get; internal set;
        }
        public string PdfEncryptionEnableChanging
        {
            get; internal set;
        }
        public string PdfEncryptionEnableCopying
        {
            get; internal set;
        }
        public string PdfEncryptionEnableFillingForms
        {
            get; internal set;
        }
        public string PdfEncryptionEnableAnnotating
        {
            get; internal set;
        }
        public string XhtmlUseSeparateCss
        {
            get; internal set;
        }
        public string ExportAllInOneFile
        {
            get; internal set;
        }
        public string XhtmlTitle
        {
            get; internal set;
        }
        /// <summary>
        /// XhtmlToolbarType is the only XHTML option held as an int; the CSS, title and
        /// fixed-header options are strings.
        /// </summary>
        public int XhtmlToolbarType
        {
            get; internal set;
        }
        public string XhtmlUseAdvancedCss
        {
            get; internal set;
        }
        public string XhtmlFixedHeader
        {
            get; internal set;
        }
        public string DocxFloatingTableMode
        {
            get; internal set;
        }
        public string DocxCellScalingPercentageHeight
        {
            get; internal set;
        }
        /// <summary>
        /// The DOCX author, title, keywords and subject mirror the PDF ones but are separate
        /// values, so each format's metadata must be filled in on its own.
        /// </summary>
        public string DocxAuthor
        {
            get; internal set;
        }
        public string DocxTitle
        {
            get; internal set;
        }
        public string DocxKeywords
        {
            get; internal set;
        }
        public string DocxSubject
        {
            get; internal set;
        }
        public string PptxFontScalingPercentage
        {
            get; internal set;
        }
        public string PptxAnimation
        {
            get; internal set;
        }
        public string TtyEmulation
        {
            get; internal set;
        }
        public string TtyAdvanceAfterPrint
        {
            get; internal set;
        }
        /// <summary>
        /// ExportFile and ExportPath are separate strings that are neither combined nor checked
        /// here; joining them into a target location is left to the consumer.
        /// </summary>
        public string ExportFile
        {
            get; internal set;
        }
        public string ExportPath
        {
            get; internal set;
        }
        public string ExportQuiet
        {
            get; internal set;
        }
        /// <summary>
        /// The four verbosity values cover text, RTF, table and table-cell content, each stored as
        /// its own string.
        /// </summary>
        public string VerbosityText
        {
            get; internal set;
        }
        public string VerbosityRtf
        {
            get; internal set;
        }
        public string VerbosityTable
        {
            get; internal set;
        }
        public string VerbosityTableCell
        {
            get; internal set;
        }
        /// <summary>
        /// ExportShowResult and ExportShowResultAvailable are independent strings; nothing here
        /// makes one depend on the other.
        /// </summary>
        public string ExportShowResult
        {
            get; internal set;
        }
        public string ExportShowResultAvailable
        {
            get; internal set;
        }
    }
}
