/*
 * Exports the designer's current repository item to a file in a fresh temporary folder and returns
 * that file's path. Export first syncs the item from the repository. It then builds a file name
 * and target paths from the requested export target and fills ll.ExportOptions from the
 * ExportAsModel fields that apply to that target. Every known target case ends with a goto into
 * the shared PICTURE_EMF/XPS block, so options are always collected before the single ll.Export
 * call. The ll instance is shared state: export options, the XHTML extension parameter and a
 * ReportParametersCollected handler are all set on it during the call.
 */
using evrilix.Reporting.Repository;
using evrilix.Reporting.Web.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using System;
using System.IO;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Holds no state of its own; everything comes in through the Export parameters, and the
    /// results go to ll and the file system.
    /// </summary>
    public class ExportService : IExportService
    {
        /// <summary>
        /// Returns destPath, not the localExportTarget path handed to ll.Export. Throws
        /// ListLabelException for a target the switch does not know, and rethrows export failures,
        /// wrapping them only when a parameter error was recorded.
        /// </summary>
        public string Export(IWebReportDesignerInstance instance, ListLabel ll, ExportAsModel exportAsModel)
        {
            // update repos item in ll session, e.g. assigned data sources can been changed, properties updated, ect.
            RepositoryItem item = ll.FileRepository.GetItem(instance.CurrentRepositoryItemID);
            // The item read here is looked up by instance.CurrentRepositoryItemID, the same ID
            // later passed to ExportConfiguration, so the synced item is the one that gets
            // exported.
            RepositoryItemDescriptor.SyncItemFromRepository(item, false);

            // if action parsing is enabled, the dynamic actions target is used instead.
            if (ll.ExportOptions[LlExportOption.ExportActionParsingEnable] == "1" && exportAsModel.ExportTarget.Equals(ExportEnumHelper.GetString(LlExportTarget.ACTIONS), StringComparison.Ordinal))
            {
                // The swap happens before any path or option work, so the extension lookup, the
                // switch and ExportConfiguration all read the replaced target string.
                exportAsModel.ExportTarget = ExportEnumHelper.GetString(LlExportTarget.ACTIONSDYNAMIC);
            }

            // A new Guid folder per call keeps repeated or concurrent exports of the same report
            // apart; two exports of one report land in two different Export/<guid> folders.
            string tempDestDir = Path.Combine(WebReportDesignerConfig.ResolvedTempDirectory, "Export", Guid.NewGuid().ToString());
            // Splitting on the platform's invalid file name characters and joining with "_" puts
            // one underscore in place of each such character: "North/South" becomes "North_South",
            // and "A//B" becomes "A__B" because the empty piece between the slashes is kept.
            string fileName = string.Join("_", item.UIName.Split(Path.GetInvalidFileNameChars()));
            string destPath = Path.Combine(tempDestDir, fileName);

            // update extension by export target
            destPath = ExportHelper.ChangeExtensionFromExportTarget(destPath, ExportEnumHelper.GetTargetFromString(exportAsModel.ExportTarget));
            // localExportTarget takes its extension from GetExtensionFromExportTarget, while
            // destPath's came from ChangeExtensionFromExportTarget. The two can differ, as the
            // .zip branch below shows, and only destPath is returned.
            string localExportTarget = Path.ChangeExtension(destPath, ExportEnumHelper.GetExtensionFromExportTarget(ExportEnumHelper.GetTargetFromString(exportAsModel.ExportTarget)));

            // The folder has to exist before the export, because localExportTarget lies inside it;
            // with a fresh Guid it is normally missing, so the branch normally runs.
            if (!Directory.Exists(tempDestDir))
            {
                Directory.CreateDirectory(tempDestDir);
            }
            // For XHTML the toolbar parameter is first set to "0" here and then set again in the
            // XHTML case from XhtmlToolbarType, so the model's value is the one set last.
            if (exportAsModel.ExportTarget.Equals(ExportEnumHelper.GetString(LlExportTarget.XHTML), StringComparison.Ordinal))
            {
                ll.Core.LlXSetParameter(LlExtensionType.Export, "XHTML", "XHTML.ToolbarType", "0");
            }

            // When destPath ends in ".zip", these options name destPath's file and the temp
            // folder, so the archive options point at the same path the method returns, while
            // ll.Export still receives localExportTarget.
            if (destPath.EndsWith(".zip"))
            {
                ll.ExportOptions.Add(LlExportOption.CoreZipArchive, "1");
                ll.ExportOptions.Add(LlExportOption.CoreExportTargetFilename, Path.GetFileName(destPath));
                ll.ExportOptions.Add(LlExportOption.CoreExportTargetPath, tempDestDir);
            }

            // hasParameterError is captured by the handler below and read in the catch block; it
            // stays false unless ReportParametersCollected is raised with a non-empty
            // NeedDataError.
            bool hasParameterError = false;
            // The handler is attached to ll on every Export call. It only records that a collected
            // parameter reported an error and does not itself stop the export.
            ll.ReportParametersCollected += (_, e) =>
            {
                if (!string.IsNullOrEmpty(e.NeedDataError))
                {
                    hasParameterError = true;
                }
            };

            // Matching is on the upper-cased target, so "pdf" and "PDF" both reach the PDF case,
            // whereas the earlier ACTIONS and XHTML checks compare the original string ordinally.
            switch (exportAsModel.ExportTarget.ToUpperInvariant())
            {
                // Each case below only adds options and then jumps with goto case to the shared
                // export block; PICTURE_EMF and XPS add no options and go straight to it.
                case "PDF":
                    ll.ExportOptions.Add(LlExportOption.AcrobatAuthor, exportAsModel.PdfAuthor);
                    ll.ExportOptions.Add(LlExportOption.AcrobatTitle, exportAsModel.PdfTitle);
                    ll.ExportOptions.Add(LlExportOption.AcrobatSubject, exportAsModel.PdfSubject);
                    ll.ExportOptions.Add(LlExportOption.AcrobatKeywords, exportAsModel.PdfKeywords);
                    ll.ExportOptions.Add(LlExportOption.AcrobatConformance, exportAsModel.PdfConformance);
                    // PDF passes the JPEG picture quality but, unlike most other cases, no
                    // resolution or bits per pixel.
                    ll.ExportOptions.Add(LlExportOption.PictureQuality, exportAsModel.PictureJpegQuality.ToString());
                    // PDF/A forbids encryption, so the encryption options are added only when the
                    // conformance string does not start with "PDF/A-".
                    if (!exportAsModel.PdfConformance.StartsWith("PDF/A-"))
                    {
                        ll.ExportOptions.Add(LlExportOption.AcrobatEncryptionEncryptFile, exportAsModel.PdfEncryptionEncryptFile);
                        ll.ExportOptions.Add(LlExportOption.AcrobatEncryptionUserPassword, exportAsModel.PdfUserPassword);
                        ll.ExportOptions.Add(LlExportOption.AcrobatEncryptionOwnerPassword, exportAsModel.PdfOwnerPassword);
                        // Filling forms is passed only when annotating is also enabled; permission
                        // flags other than "1" (or not sent) are left out completely, not passed as "0".
                        if (string.Equals(exportAsModel.PdfEncryptionEnableAnnotating, "1", StringComparison.Ordinal))
                        {
                            ll.ExportOptions.Add(LlExportOption.AcrobatEncryptionEnableAnnotating, exportAsModel.PdfEncryptionEnableAnnotating);
                            if (string.Equals(exportAsModel.PdfEncryptionEnableFillingForms, "1", StringComparison.Ordinal))
                            {
                                ll.ExportOptions.Add(LlExportOption.AcrobatEncryptionEnableFillingForms, exportAsModel.PdfEncryptionEnableFillingForms);
                            }
                        }
                        if (string.Equals(exportAsModel.PdfEncryptionEnablePrinting, "1", StringComparison.Ordinal))
                        {
                            ll.ExportOptions.Add(LlExportOption.AcrobatEncryptionEnablePrinting, exportAsModel.PdfEncryptionEnablePrinting);
                        }
                        if (string.Equals(exportAsModel.PdfEncryptionEnableChanging, "1", StringComparison.Ordinal))
                        {
                            ll.ExportOptions.Add(LlExportOption.AcrobatEncryptionEnableChanging, exportAsModel.PdfEncryptionEnableChanging);
                        }
                        if (string.Equals(exportAsModel.PdfEncryptionEnableCopying, "1", StringComparison.Ordinal))
                        {
                            ll.ExportOptions.Add(LlExportOption.AcrobatEncryptionEnableCopying, exportAsModel.PdfEncryptionEnableCopying);
                        }
                    }

                    goto case "PICTURE_EMF";

                case "RTF":
                    // RTF is the only case that passes PictureFormat, and it gets no
                    // PictureQuality.
                    ll.ExportOptions.Add(LlExportOption.PictureResolution, exportAsModel.Resolution.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureBitsPerPixel, exportAsModel.PictureBitsPerPixel.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureFormat, exportAsModel.PictureFormat);
                    goto case "PICTURE_EMF";

                case "PICTURE_BMP":
                    ll.ExportOptions.Add(LlExportOption.PictureResolution, exportAsModel.Resolution.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureBitsPerPixel, exportAsModel.PictureBitsPerPixel.ToString());
                    goto case "PICTURE_EMF";

                case "PICTURE_TIFF":
                    ll.ExportOptions.Add(LlExportOption.PictureResolution, exportAsModel.Resolution.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureBitsPerPixel, exportAsModel.PictureBitsPerPixel.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureTiffCompressionType, exportAsModel.TiffCompressionType);
                    // Compression quality is passed only for "JPEG" or "ZIP", compared ordinally,
                    // so a lower-case "jpeg" leaves it out; any other compression type sends only
                    // the type.
                    if (exportAsModel.TiffCompressionType.Equals("JPEG", StringComparison.Ordinal) || exportAsModel.TiffCompressionType.Equals("ZIP", StringComparison.Ordinal))
                    {
                        ll.ExportOptions.Add(LlExportOption.PictureTiffCompressionQuality, exportAsModel.TiffCompressionQuality.ToString());
                    }

                    goto case "PICTURE_EMF";

                case "PICTURE_MULTITIFF":
                    ll.ExportOptions.Add(LlExportOption.PictureResolution, exportAsModel.Resolution.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureBitsPerPixel, exportAsModel.PictureBitsPerPixel.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureTiffCompressionType, exportAsModel.TiffCompressionType);
                    // Same rule as single-page TIFF: quality is sent only for "JPEG" or "ZIP".
                    if (exportAsModel.TiffCompressionType.Equals("JPEG", StringComparison.Ordinal) || exportAsModel.TiffCompressionType.Equals("ZIP", StringComparison.Ordinal))
                    {
                        ll.ExportOptions.Add(LlExportOption.PictureTiffCompressionQuality, exportAsModel.TiffCompressionQuality.ToString());
                    }

                    goto case "PICTURE_EMF";

                case "PICTURE_JPEG":
                    ll.ExportOptions.Add(LlExportOption.PictureResolution, exportAsModel.Resolution.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureBitsPerPixel, exportAsModel.PictureBitsPerPixel.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureQuality, exportAsModel.PictureJpegQuality.ToString());
                    goto case "PICTURE_EMF";

                case "PICTURE_PNG":
                    ll.ExportOptions.Add(LlExportOption.PictureResolution, exportAsModel.Resolution.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureBitsPerPixel, exportAsModel.PictureBitsPerPixel.ToString());
                    goto case "PICTURE_EMF";

                // XLS and XLSX add identical options, line for line.
                case "XLS":
                    ll.ExportOptions.Add(LlExportOption.PictureResolution, exportAsModel.Resolution.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureBitsPerPixel, exportAsModel.PictureBitsPerPixel.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureQuality, exportAsModel.PictureJpegQuality.ToString());
                    ll.ExportOptions.Add(LlExportOption.XlsBssWorksheetName, exportAsModel.XlsWorksheetName);
                    ll.ExportOptions.Add(LlExportOption.XlsBssFontScalingThreshold, exportAsModel.XlsFontScalingPercentage.ToString());
                    ll.ExportOptions.Add(LlExportOption.XlsBssShowGridlines, exportAsModel.XlsShowGridlines);
                    ll.ExportOptions.Add(LlExportOption.XlsBssAllPagesInOneSheet, exportAsModel.XlsAllPagesOneSheet);
                    ll.ExportOptions.Add(LlExportOption.XlsBssExportInfinitePage, exportAsModel.ExportInfinitePage);
                    ll.ExportOptions.Add(LlExportOption.XlsBssOnlyTable, exportAsModel.ExportOnlyTableData);
                    // Header/footer and group-line skipping are passed only when only-table export
                    // is "1"; otherwise those options are left out rather than sent as "0".
                    if (exportAsModel.ExportOnlyTableData.Equals("1", StringComparison.Ordinal))
                    {
                        ll.ExportOptions.Add(LlExportOption.XlsBssIgnoreHeaderFooter, exportAsModel.XlsIgnoreHeaderFooterLines.ToString());
                        ll.ExportOptions.Add(LlExportOption.XlsBssIgnoreGroupLines, exportAsModel.XlsIgnoreGroupLines);
                    }

                    ll.ExportOptions.Add(LlExportOption.XlsBssProtect, exportAsModel.XlsProtectionProtectSheets);
                    // The protect flag is always passed, but the sheet password only when that
                    // flag is "1".
                    if (exportAsModel.XlsProtectionProtectSheets.Equals("1", StringComparison.Ordinal))
                    {
                        ll.ExportOptions.Add(LlExportOption.XlsBssPassword, exportAsModel.XlsProtectionProtectSheetsPassword);
                    }

                    goto case "PICTURE_EMF";

                case "XLSX":
                    ll.ExportOptions.Add(LlExportOption.PictureResolution, exportAsModel.Resolution.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureBitsPerPixel, exportAsModel.PictureBitsPerPixel.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureQuality, exportAsModel.PictureJpegQuality.ToString());
                    ll.ExportOptions.Add(LlExportOption.XlsBssWorksheetName, exportAsModel.XlsWorksheetName);
                    ll.ExportOptions.Add(LlExportOption.XlsBssFontScalingThreshold, exportAsModel.XlsFontScalingPercentage.ToString());
                    ll.ExportOptions.Add(LlExportOption.XlsBssShowGridlines, exportAsModel.XlsShowGridlines);
                    ll.ExportOptions.Add(LlExportOption.XlsBssAllPagesInOneSheet, exportAsModel.XlsAllPagesOneSheet);
                    ll.ExportOptions.Add(LlExportOption.XlsBssExportInfinitePage, exportAsModel.ExportInfinitePage);
                    ll.ExportOptions.Add(LlExportOption.XlsBssOnlyTable, exportAsModel.ExportOnlyTableData);
                    if (exportAsModel.ExportOnlyTableData.Equals("1", StringComparison.Ordinal))
                    {
                        ll.ExportOptions.Add(LlExportOption.XlsBssIgnoreHeaderFooter, exportAsModel.XlsIgnoreHeaderFooterLines.ToString());
                        ll.ExportOptions.Add(LlExportOption.XlsBssIgnoreGroupLines, exportAsModel.XlsIgnoreGroupLines);
                    }

                    ll.ExportOptions.Add(LlExportOption.XlsBssProtect, exportAsModel.XlsProtectionProtectSheets);
                    if (exportAsModel.XlsProtectionProtectSheets.Equals("1", StringComparison.Ordinal))
                    {
                        ll.ExportOptions.Add(LlExportOption.XlsBssPassword, exportAsModel.XlsProtectionProtectSheetsPassword);
                    }

                    goto case "PICTURE_EMF";

                case "DOCX":
                    // DOCX document properties come from the Docx* fields, separate from the Pdf*
                    // fields used by the PDF case.
                    ll.ExportOptions.Add(LlExportOption.WmlBssAuthor, exportAsModel.DocxAuthor);
                    ll.ExportOptions.Add(LlExportOption.WmlBssTitle, exportAsModel.DocxTitle);
                    ll.ExportOptions.Add(LlExportOption.WmlBssSubject, exportAsModel.DocxSubject);
                    ll.ExportOptions.Add(LlExportOption.WmlBssKeywords, exportAsModel.DocxKeywords);
                    ll.ExportOptions.Add(LlExportOption.WmlBssFloatingTableMode, exportAsModel.DocxFloatingTableMode);
                    ll.ExportOptions.Add(LlExportOption.WmlBssCellScaleThreshold, exportAsModel.DocxCellScalingPercentageHeight);
                    ll.ExportOptions.Add(LlExportOption.PictureResolution, exportAsModel.Resolution.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureBitsPerPixel, exportAsModel.PictureBitsPerPixel.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureQuality, exportAsModel.PictureJpegQuality.ToString());
                    goto case "PICTURE_EMF";

                case "MHTML":
                    ll.ExportOptions.Add(LlExportOption.PictureResolution, exportAsModel.Resolution.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureBitsPerPixel, exportAsModel.PictureBitsPerPixel.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureQuality, exportAsModel.PictureJpegQuality.ToString());
                    goto case "PICTURE_EMF";

                case "XHTML":
                    // Sets the XHTML toolbar parameter again, now from the model, after the "0"
                    // set before the switch, and also passes the same value as an export option.
                    ll.Core.LlXSetParameter(LlExtensionType.Export, "XHTML", "XHTML.ToolbarType", exportAsModel.XhtmlToolbarType.ToString());
                    ll.ExportOptions.Add(LlExportOption.XhtmlToolbarType, exportAsModel.XhtmlToolbarType.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureResolution, exportAsModel.Resolution.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureBitsPerPixel, exportAsModel.PictureBitsPerPixel.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureQuality, exportAsModel.PictureJpegQuality.ToString());
                    ll.ExportOptions.Add(LlExportOption.XhtmlUseSeparateCss, exportAsModel.XhtmlUseSeparateCss);
                    ll.ExportOptions.Add(LlExportOption.CoreExportAllInOneFile, exportAsModel.ExportAllInOneFile);
                    // Here infinite page and fixed header are passed only when "1", unlike XLS and
                    // XLSX, which always pass the infinite-page value.
                    if (exportAsModel.ExportInfinitePage.Equals("1", StringComparison.Ordinal))
                    {
                        ll.ExportOptions.Add(LlExportOption.XlsBssExportInfinitePage, exportAsModel.ExportInfinitePage);
                    }

                    if (exportAsModel.XhtmlFixedHeader.Equals("1", StringComparison.Ordinal))
                    {
                        ll.ExportOptions.Add(LlExportOption.XhtmlBssFixedHeader, exportAsModel.XhtmlFixedHeader);
                    }

                    goto case "PICTURE_EMF";

                case "SVG":
                    ll.ExportOptions.Add(LlExportOption.PictureResolution, exportAsModel.Resolution.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureBitsPerPixel, exportAsModel.PictureBitsPerPixel.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureQuality, exportAsModel.PictureJpegQuality.ToString());
                    goto case "PICTURE_EMF";

                case "XML":
                    // XML sends its table-only flag under the same option key the Excel cases use.
                    ll.ExportOptions.Add(LlExportOption.XlsBssOnlyTable, exportAsModel.ExportOnlyTableData);
                    goto case "PICTURE_EMF";

                case "TXT":
                    // TXT and TXT_LAYOUT share only the charset option; the rest of each case's
                    // options differ.
                    ll.ExportOptions.Add(LlExportOption.TextBssCharSet, exportAsModel.TxtCharset);
                    ll.ExportOptions.Add(LlExportOption.TextBssFrameChar, exportAsModel.TxtFrameChar);
                    ll.ExportOptions.Add(LlExportOption.TextBssSeparatorChar, exportAsModel.TxtSeparatorChar);
                    ll.ExportOptions.Add(LlExportOption.TextBssIgnoreGroupLines, exportAsModel.TxtIgnoreGroupLines);
                    ll.ExportOptions.Add(LlExportOption.TextBssIgnoreHeaderFooter, exportAsModel.TxtIgnoreHeaderFooterLines);
                    goto case "PICTURE_EMF";

                case "TXT_LAYOUT":
                    ll.ExportOptions.Add(LlExportOption.TextBssCharSet, exportAsModel.TxtCharset);
                    ll.ExportOptions.Add(LlExportOption.TextBssVerbosityText, exportAsModel.VerbosityText);
                    ll.ExportOptions.Add(LlExportOption.TextBssVerbosityRTF, exportAsModel.VerbosityRtf);
                    ll.ExportOptions.Add(LlExportOption.TextBssVerbosityTable, exportAsModel.VerbosityTable);
                    ll.ExportOptions.Add(LlExportOption.TextBssVerbosityTableCell, exportAsModel.VerbosityTableCell);
                    // TXT_LAYOUT, like JSON, passes the infinite-page flag under the Excel option
                    // key.
                    ll.ExportOptions.Add(LlExportOption.XlsBssExportInfinitePage, exportAsModel.ExportInfinitePage);
                    goto case "PICTURE_EMF";

                case "TTY":
                    // TTY adds only its two TTY options and no picture settings.
                    ll.ExportOptions.Add(LlExportOption.TextBssAdvanceAfterPrint, exportAsModel.TtyAdvanceAfterPrint);
                    ll.ExportOptions.Add(LlExportOption.TextBssTtyEmulation, exportAsModel.TtyEmulation);
                    goto case "PICTURE_EMF";

                case "PPTX":
                    ll.ExportOptions.Add(LlExportOption.PptxBssFontScalingPercentage, exportAsModel.PptxFontScalingPercentage);
                    ll.ExportOptions.Add(LlExportOption.PptxBssAnimation, exportAsModel.PptxAnimation);
                    ll.ExportOptions.Add(LlExportOption.PictureResolution, exportAsModel.Resolution.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureBitsPerPixel, exportAsModel.PictureBitsPerPixel.ToString());
                    ll.ExportOptions.Add(LlExportOption.PictureQuality, exportAsModel.PictureJpegQuality.ToString());
                    goto case "PICTURE_EMF";

                case "JSON":
                    ll.ExportOptions.Add(LlExportOption.XlsBssExportInfinitePage, exportAsModel.ExportInfinitePage);
                    goto case "PICTURE_EMF";

                // Shared export block: one ExportConfiguration is built from the target,
                // localExportTarget and the current repository item ID, and run with every option
                // added above.
                case "PICTURE_EMF":
                case "XPS":
                    try
                    {
                        // Export
                        var configuration = new ExportConfiguration(ExportEnumHelper.GetTargetFromString(exportAsModel.ExportTarget), localExportTarget, instance.CurrentRepositoryItemID);
                        ll.Export(configuration);
                    }
                    catch (Exception ex)
                    {
                        // When a parameter error was recorded, the failure is replaced by a
                        // message the engine loads by numeric id, with the original kept as inner
                        // exception.
                        if (hasParameterError)
                        {
                            // Get message from LL.
                            throw new Exception(ll.Core.LoadString(35200), ex);
                        }

                        // The bare throw rethrows the original exception with its stack trace
                        // unchanged.
                        throw;
                    }

                    break;

                // An unknown target reaches this point after the temp folder, the zip options and
                // the event handler have already been set up.
                default:
                    throw new ListLabelException(exportAsModel.ExportTarget + " is an unknown export target");
            }

            // destPath always lies inside this call's Guid folder; nothing in this method deletes
            // that folder.
            return destPath;
        }
    }
}
