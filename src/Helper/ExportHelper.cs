/*
 * Maps report export targets to the labels, file names and groupings a web front end needs. A
 * fixed list of format labels is built once at type load. The other members are stateless lookups
 * keyed by the target enum. The display-name lookup also takes a ListLabel instance, whose Core
 * supplies localized strings by numeric id. For file names, a small set of targets is sent to a
 * zip name before the per-target extension lookup is used.
 */
using evrilix.Reporting.Dom;
using System;
using System.IO;
using System.Linq;

namespace evrilix.Reporting.Web.Helper
{
    internal static class ExportHelper
	{
        /// <summary>
        /// All supported file export formats by this helper class.
        /// </summary>
		public static readonly string[] ExportFormats = new Func<string[]>(() =>
		{
            // Each label is placed by a literal index, not by enum member, so moving a line
            // changes nothing but changing a number moves that label. Positions 0 through 23 each
            // receive exactly one entry, and any slot past them stays null.
            string[] array = new string[(int)(LlExportTarget.FullAccess + 1)];
            array[0] = "QuickView";
            array[9] = "PDF";
            array[2] = "XLSX";
            array[1] = "Word";
            array[3] = "BMP";
            array[4] = "GIF";
            array[5] = "JPG";
            array[6] = "PNG";
            array[7] = "TIF";
            array[12] = "XPS";
            array[8] = "Animated GIF";
            array[20] = "GraphicDoc";
            array[13] = "PowerPoint";
            array[14] = "Email";
            array[16] = "MHTML";
            array[11] = "XML";
            array[17] = "RTF";
            array[21] = "Printer";
            array[15] = "MIME-S/MHT";
            array[18] = "CSV";
            array[19] = "DIF";
            array[10] = "AFP";
            array[22] = "Zip";
            array[23] = "Latex";
            // The lambda runs once, while the class's static fields initialize, so this array is
            // built a single time and shared by every caller.
            return array;
        }).Invoke();

        /// <summary>
        /// All file export formats that need to be zipped because the result of the export is multiple
        /// files or one file with large size.
        /// </summary>
        public static readonly LlExportTarget[] FormatsToZip =
        {
            LlExportTarget.Csv, LlExportTarget.TextApproximated, LlExportTarget.Multidoc, LlExportTarget.Msg, LlExportTarget.Mapi
        };

		/// <summary>
		/// Changes the passed file extension based on the passed <c>LlExportTarget</c>
		/// </summary>
		/// <param name="fileName">Name of the file</param>
		/// <param name="exportTarget">Export format of the file</param>
		/// <returns>Returns the new file name with the new extension</returns>
		internal static string ChangeExtensionFromExportTarget(string fileName, LlExportTarget exportTarget)
        {
            // Special case: these formats are packed into a ZIP file
            if (FormatsToZip.Contains(exportTarget))
                return Path.ChangeExtension(fileName, "zip");

            // Every target outside FormatsToZip takes its extension from ExportEnumHelper.
            // Path.ChangeExtension replaces only the last extension and adds one if there is none,
            // so "report.pdf" with Csv becomes "report.zip" through the branch above, and "report"
            // becomes "report.zip" too.
            return Path.ChangeExtension(fileName, ExportEnumHelper.GetExtensionFromExportTarget(exportTarget));
        }

		/// <summary>
		/// Returns a user friendly / localized string from the passed <c>LlExportTarget</c>
		/// </summary>
		/// <param name="exportTarget">Export format of the file</param>
		/// <param name="ll">Instance of <c>ListLabel</c></param>
		/// <returns>Returns a user friendly / localized string</returns>
		internal static string GetDisplayNameFromExportTarget(LlExportTarget exportTarget, ListLabel ll)
        {
            string result = null;
            // Each listed target loads a localized string by a fixed id through ll.Core. Only
            // those branches touch ll, so the default branch still works when ll is null.
            switch (exportTarget)
            {
                case LlExportTarget.AnyTarget:
                    result = ll.Core.LoadString(2602);
                    break;
                case LlExportTarget.Word:
                    result = ll.Core.LoadString(2002);
                    break;
                case LlExportTarget.Excel:
                    result = ll.Core.LoadString(2802);
                    break;
                case LlExportTarget.Bmp:
                    result = ll.Core.LoadString(2402);
                    break;
                case LlExportTarget.Gif:
                    result = ll.Core.LoadString(2404);
                    break;
                case LlExportTarget.Jpg:
                    result = ll.Core.LoadString(2405);
                    break;
                case LlExportTarget.Png:
                    result = ll.Core.LoadString(2406);
                    break;
                case LlExportTarget.Tiff:
                    result = ll.Core.LoadString(2403);
                    break;
                case LlExportTarget.AnimatedGif:
                    result = ll.Core.LoadString(2407);
                    break;
                // Pdf and PdfFile share one display string.
                case LlExportTarget.Pdf:
                case LlExportTarget.PdfFile:
                    result = ll.Core.LoadString(2702);
                    break;
                case LlExportTarget.Zip:
                    result = ll.Core.LoadString(2892);
                    break;
                case LlExportTarget.Excel97:
                    result = ll.Core.LoadString(2102);
                    break;
                case LlExportTarget.Ascii:
                    result = ll.Core.LoadString(2010);
                    break;
                case LlExportTarget.Xml:
                    result = ll.Core.LoadString(2668);
                    break;
                case LlExportTarget.Rtf:
                    result = ll.Core.LoadString(2680);
                    break;
                case LlExportTarget.Xps:
                    result = ll.Core.LoadString(2691);
                    break;
                case LlExportTarget.Mht:
                    result = ll.Core.LoadString(2684);
                    break;
                case LlExportTarget.Ppt:
                    result = ll.Core.LoadString(2302);
                    break;
                case LlExportTarget.Ppt2007:
                    result = ll.Core.LoadString(2909);
                    break;
                case LlExportTarget.Csv:
                    result = ll.Core.LoadString(2902);
                    break;
                case LlExportTarget.Dif:
                    result = ll.Core.LoadString(2908);
                    break;
                case LlExportTarget.Afp:
                    result = ll.Core.LoadString(2872);
                    break;
                case LlExportTarget.Printer:
                    result = ll.Core.LoadString(5);
                    break;
                // Unlisted targets fall back to the enum member name. For example, Msg appears in
                // FormatsToZip but not here, so it is shown as "Msg".
                default:
                    result = exportTarget.ToString();
                    break;
            }

			return result;
		}

        /// <summary>
        /// Gets the export group as integer
        /// </summary>
        internal static int GetExportGroupFromExportTarget(LlExportTarget exportTarget)
        {
            // Groups are the plain numbers 0 to 5, and this class gives them no further meaning.
            // For example, Png yields 3, Pdf and Xps both yield 1, and any target not named below,
            // such as Msg or Multidoc, yields 5.
            switch (exportTarget)
            {
                case LlExportTarget.AnyTarget:
                case LlExportTarget.Printer:
                    return 0;

                case LlExportTarget.Excel:
                case LlExportTarget.Pdf:
                case LlExportTarget.Xml:
                case LlExportTarget.PdfFile:
                case LlExportTarget.Zip:
                case LlExportTarget.Xps:
                    return 1;

                case LlExportTarget.Dif:
                case LlExportTarget.Ascii:
                case LlExportTarget.Excel97:
                case LlExportTarget.Csv:
                case LlExportTarget.Ppt:
                case LlExportTarget.Ppt2007:
                case LlExportTarget.Rtf:
                case LlExportTarget.Word:
                    return 2;

                case LlExportTarget.Bmp:
                case LlExportTarget.Gif:
                case LlExportTarget.Jpg:
                case LlExportTarget.Png:
                case LlExportTarget.Tiff:
                case LlExportTarget.AnimatedGif:
                case LlExportTarget.Mht:
                    return 3;

                case LlExportTarget.Afp:
                    return 4;

                default:
                    // This branch catches every target without a case, including those that the
                    // display-name lookup also leaves to ToString.
                    return 5;
            }
        }
    }
}
