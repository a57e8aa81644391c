// Stand-in for the reporting engine: laying a project out on pages with the data provider's rows, and
// writing those pages in the export formats (paged HTML, PDF, XML, JSON, text, SVG).
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Xml.Linq;
using evrilix.Reporting.DataProviders;
using evrilix.Reporting.Dom;
using Newtonsoft.Json;

namespace evrilix.Reporting
{
    /// <summary>
    /// A printed page: its objects with their evaluated contents. Positions in 1/1000 mm.
    /// </summary>
    internal sealed class PrintedPage
    {
        public int Number { get; set; }
        public List<PrintedObject> Objects { get; } = new List<PrintedObject>();
    }

    internal sealed class PrintedObject
    {
        /// <summary>
        /// "Text", "Table" or "Picture".
        /// </summary>
        public string Kind { get; set; }
        public string Name { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public List<string> Lines { get; } = new List<string>();
        public List<PrintedRow> Rows { get; } = new List<PrintedRow>();
    }

    internal sealed class PrintedRow
    {
        public bool IsHeader { get; set; }
        public List<string> Cells { get; } = new List<string>();
        public List<double> Widths { get; } = new List<double>();

        /// <summary>
        /// The data of the row's drill-down link (to pass to TriggerPrint), or null.
        /// </summary>
        public string DrillDown { get; set; }
    }

    internal static class ReportLayout
    {
        /// <summary>
        /// Height of one table line.
        /// </summary>
        public const double LineHeight = 5000;

        public static double Number(string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : 0;
        }

        /// <summary>
        /// Evaluates an expression against the given identifiers (fields, parameters) and page; an
        /// expression with an error gives the error text.
        /// </summary>
        public static string Evaluate(ListLabel listLabel, string expression, IDictionary<string, object> values, int page,
            IEnumerable<IDictionary<string, object>> tableRows = null, IEnumerable<IDictionary<string, object>> jobRows = null)
        {
            return TryEvaluate(listLabel, expression, values, page, out var value, out var error, tableRows, jobRows) ? ExpressionText.ToDisplayString(value) : error;
        }

        private static bool TryEvaluate(ListLabel listLabel, string expression, IDictionary<string, object> values, int page, out object value, out string error,
            IEnumerable<IDictionary<string, object>> tableRows = null, IEnumerable<IDictionary<string, object>> jobRows = null)
        {
            var evaluator = new ExpressionEvaluator(listLabel, true) { CurrentRow = values, CurrentPage = page, TableRows = tableRows, JobRows = jobRows };
            return evaluator.TryEvaluate(expression ?? "", out value, out _, out error);
        }

        /// <summary>
        /// The rows of the table of a field "Table.Column".
        /// </summary>
        public static IEnumerable<ITableRow> RowsOfField(ListLabel listLabel, string field)
        {
            var dot = field.LastIndexOf('.');
            var table = dot > 0 ? listLabel.GetDataProvider()?.GetTable(field.Substring(0, dot)) : null;
            return table?.Rows ?? Enumerable.Empty<ITableRow>();
        }

        /// <summary>
        /// The value of the column of a field "Table.Column" (or "Column") in a row.
        /// </summary>
        public static object FieldValue(ITableRow row, string field)
        {
            var column = field.Substring(field.LastIndexOf('.') + 1);
            return row.Columns.FirstOrDefault(c => string.Equals(c.ColumnName, column, StringComparison.OrdinalIgnoreCase))?.Content;
        }

        /// <summary>
        /// Lays the project out: the report containers' tables give the rows (filtered, split into pages by
        /// the containers' heights), every page shows the objects whose layer condition holds.
        /// </summary>
        public static List<PrintedPage> Build(ListLabel listLabel, PrintJob job, PrintRequest request, ProjectBase project, Dictionary<string, object> values)
        {
            var containerPages = new Dictionary<ObjectReportContainer, List<List<PrintedRow>>>();
            // The rows printed by the tables, with their page numbers (for the sum variables).
            var printedRows = new List<(int Page, IDictionary<string, object> Values)>();
            foreach (var container in project.Objects.OfType<ObjectReportContainer>())
            {
                containerPages[container] = LayOutContainer(listLabel, job, request, container, values, printedRows);
            }
            var pageCount = Math.Max(1, containerPages.Values.Select(p => p.Count).DefaultIfEmpty(0).Max());
            var pages = new List<PrintedPage>();
            for (var number = 1; number <= pageCount; number++)
            {
                var page = new PrintedPage { Number = number };
                foreach (var item in project.Objects)
                {
                    var layer = project.Layers.FirstOrDefault(l => l.LayerId == item.LayerId.ToString(CultureInfo.InvariantCulture));
                    if (layer != null && !(TryEvaluate(listLabel, layer.Condition, values, number, out var visible, out _) && visible is bool shown && shown))
                    {
                        continue;
                    }
                    var printed = new PrintedObject
                    {
                        Name = item.Name,
                        Left = Number(item.Position.Left),
                        Top = Number(item.Position.Top),
                        Width = Number(item.Position.Width),
                        Height = Number(item.Position.Height)
                    };
                    var rowsUpToPage = printedRows.Where(r => r.Page <= number).Select(r => r.Values);
                    switch (item)
                    {
                        case ObjectText text:
                            printed.Kind = "Text";
                            printed.Lines.AddRange(text.Paragraphs.Select(p => Evaluate(listLabel, p.Contents, values, number, null, rowsUpToPage)));
                            break;
                        case ObjectReportContainer container:
                            printed.Kind = "Table";
                            if (number <= containerPages[container].Count)
                            {
                                printed.Rows.AddRange(containerPages[container][number - 1]);
                            }
                            break;
                        case ObjectBarcode barcode:
                            printed.Kind = "Picture";
                            printed.Lines.Add(Evaluate(listLabel, barcode.Source.Formula, values, number, null, rowsUpToPage));
                            break;
                        default:
                            printed.Kind = "Picture";
                            printed.Lines.AddRange(item.GetDisplayLines());
                            break;
                    }
                    page.Objects.Add(printed);
                }
                pages.Add(page);
            }
            return pages;
        }

        private static List<List<PrintedRow>> LayOutContainer(ListLabel listLabel, PrintJob job, PrintRequest request, ObjectReportContainer container, Dictionary<string, object> values,
            List<(int Page, IDictionary<string, object> Values)> printedRows)
        {
            var jobRows = printedRows.Select(r => r.Values);
            var capacity = Math.Max(1, (int)(Number(container.Position.Height) / LineHeight));
            var pages = new List<List<PrintedRow>>();
            foreach (var table in container.SubItems.OfType<SubItemTable>())
            {
                var current = pages.LastOrDefault();
                var headerShown = false;
                var link = table.DrillDownLinks.OfType<DrillDownLink>().FirstOrDefault(l => !string.IsNullOrEmpty(l.TargetProject));
                var tableRows = new List<IDictionary<string, object>>();
                foreach (var row in SourceRows(listLabel, request, table))
                {
                    if (listLabel.Core.AbortRequested)
                    {
                        throw new LL_User_Aborted_Exception();
                    }
                    var rowValues = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
                    foreach (var column in row.Columns)
                    {
                        rowValues[table.TableId + "." + column.ColumnName] = column.Content;
                    }
                    if (!string.IsNullOrWhiteSpace(table.Filter))
                    {
                        if (!TryEvaluate(listLabel, table.Filter, rowValues, pages.Count, out var keep, out var error))
                        {
                            throw new LL_Expression_Exception(error);
                        }
                        if (!(keep is bool b && b))
                        {
                            continue;
                        }
                    }
                    string drillDown = null;
                    if (link != null)
                    {
                        var target = new PrintRequest { ProjectId = link.TargetProject, RelationName = link.Relation };
                        foreach (var value in rowValues.Where(v => !v.Key.StartsWith("@", StringComparison.Ordinal)))
                        {
                            target.ParentValues[value.Key] = value.Value;
                        }
                        drillDown = job.Add(target).Id;
                    }
                    var headerRows = headerShown ? 0 : table.Lines.Header.Count;
                    if (current == null || (current.Count > 0 && current.Count + headerRows + table.Lines.Data.Count > capacity))
                    {
                        current = new List<PrintedRow>();
                        pages.Add(current);
                        headerShown = false;
                    }
                    if (!headerShown)
                    {
                        current.AddRange(table.Lines.Header.Select(line => PrintLine(listLabel, line, values, pages.Count, true, tableRows, jobRows)));
                        headerShown = true;
                    }
                    tableRows.Add(rowValues);
                    printedRows.Add((pages.Count, rowValues));
                    foreach (var line in table.Lines.Data)
                    {
                        var printed = PrintLine(listLabel, line, rowValues, pages.Count, false, tableRows, jobRows);
                        printed.DrillDown = drillDown;
                        current.Add(printed);
                    }
                }
                if (!headerShown)
                {
                    // A table without rows shows its header.
                    if (current == null)
                    {
                        current = new List<PrintedRow>();
                        pages.Add(current);
                    }
                    current.AddRange(table.Lines.Header.Select(line => PrintLine(listLabel, line, values, pages.Count, true, tableRows, jobRows)));
                }
                if (table.Lines.Footer.Count > 0)
                {
                    // The footer follows the table's last row (with that row's values), on a new page
                    // with the header when it does not fit.
                    if (current.Count + table.Lines.Footer.Count > capacity)
                    {
                        current = new List<PrintedRow>();
                        pages.Add(current);
                        current.AddRange(table.Lines.Header.Select(line => PrintLine(listLabel, line, values, pages.Count, true, tableRows, jobRows)));
                    }
                    var last = tableRows.LastOrDefault() ?? values;
                    current.AddRange(table.Lines.Footer.Select(line => PrintLine(listLabel, line, last, pages.Count, false, tableRows, jobRows)));
                }
            }
            return pages;
        }

        private static PrintedRow PrintLine(ListLabel listLabel, TableLineBase line, IDictionary<string, object> values, int page, bool isHeader,
            IEnumerable<IDictionary<string, object>> tableRows = null, IEnumerable<IDictionary<string, object>> jobRows = null)
        {
            var row = new PrintedRow { IsHeader = isHeader };
            foreach (var field in line.Fields)
            {
                row.Cells.Add(field is TableField f ? Evaluate(listLabel, f.Contents, values, page, tableRows, jobRows) : "");
                row.Widths.Add(Number(field.Width));
            }
            return row;
        }

        /// <summary>
        /// The rows a table prints: for a drill-down into the relation's child table, the child rows of the
        /// clicked parent row; otherwise all rows of the table.
        /// </summary>
        private static IEnumerable<ITableRow> SourceRows(ListLabel listLabel, PrintRequest request, SubItemTable table)
        {
            var provider = listLabel.GetDataProvider();
            if (provider == null)
            {
                return Enumerable.Empty<ITableRow>();
            }
            var relation = string.IsNullOrEmpty(request.RelationName) ? null : provider.GetRelation(request.RelationName);
            if (relation != null && relation.ChildTableName == table.TableId)
            {
                request.ParentValues.TryGetValue(relation.ParentTableName + "." + relation.ParentColumnName, out var key);
                var parent = provider.GetTable(relation.ParentTableName)?.Rows
                    .FirstOrDefault(r => ExpressionText.ToDisplayString(FieldValue(r, relation.ParentColumnName)) == ExpressionText.ToDisplayString(key));
                return parent == null ? Enumerable.Empty<ITableRow>() : parent.GetChildTable(relation).Rows;
            }
            return provider.GetTable(table.TableId)?.Rows ?? Enumerable.Empty<ITableRow>();
        }
    }

    internal static class ReportWriter
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Writes the pages in the format of <paramref name="target"/> to <paramref name="fileName"/> in
        /// <paramref name="folder"/>; paged HTML also writes one file per page (raising PageExportFinished)
        /// and the pictures. The zip options pack the written files into an archive.
        /// </summary>
        public static void Write(ListLabel listLabel, ProjectBase project, List<PrintedPage> pages, string target, string folder, string fileName, ExportOptionCollection options)
        {
            var file = Path.Combine(folder, fileName);
            var written = new List<string> { file };
            var region = project.Regions.FirstOrDefault();
            var paperWidth = ReportLayout.Number(region?.Paper.Extent.Horizontal ?? "210000");
            var paperHeight = ReportLayout.Number(region?.Paper.Extent.Vertical ?? "297000");
            switch (ExportEnumHelper.GetTargetFromString(target))
            {
                case LlExportTarget.HTML5:
                case LlExportTarget.Xhtml:
                case LlExportTarget.Html:
                    var prefix = listLabel.Core.LlXGetParameter(LlExtensionType.Export, target, "HTML5.PicturePrefix") ?? "";
                    var body = new StringBuilder();
                    foreach (var page in pages)
                    {
                        if (listLabel.Core.AbortRequested)
                        {
                            throw new LL_User_Aborted_Exception();
                        }
                        var html = PageHtml(page, paperWidth, paperHeight, folder, prefix, written);
                        var pageFile = Path.Combine(folder, "page" + page.Number + ".html");
                        File.WriteAllText(pageFile, html, new UTF8Encoding(false));
                        written.Add(pageFile);
                        body.Append(html);
                        listLabel.OnPageExportFinished(new PageExportFinishedEventArgs(page.Number, pageFile));
                    }
                    File.WriteAllText(file, "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(fileName) + "</title></head><body>" + body + "</body></html>", new UTF8Encoding(false));
                    break;
                case LlExportTarget.Pdf:
                    File.WriteAllBytes(file, Pdf(pages, paperWidth, paperHeight));
                    break;
                case LlExportTarget.Xml:
                    new XDocument(new XElement("Report", pages.Select(p => new XElement("Page", new XAttribute("Number", p.Number),
                        p.Objects.Select(o => new XElement(o.Kind, new XAttribute("Name", o.Name ?? ""),
                            o.Lines.Select(l => new XElement("Line", l)),
                            o.Rows.Select(r => new XElement("Row", new XAttribute("Header", r.IsHeader), r.Cells.Select(c => new XElement("Cell", c)))))))))).Save(file);
                    break;
                case LlExportTarget.JSON:
                    File.WriteAllText(file, JsonConvert.SerializeObject(pages, Formatting.Indented), new UTF8Encoding(false));
                    break;
                case LlExportTarget.Csv:
                case LlExportTarget.Text:
                case LlExportTarget.Ascii:
                    File.WriteAllLines(file, pages.SelectMany(p => p.Objects.SelectMany(o => o.Lines.Concat(o.Rows.Select(r => string.Join("\t", r.Cells))))), new UTF8Encoding(false));
                    break;
                case LlExportTarget.Svg:
                    File.WriteAllText(file, Svg(pages, paperWidth, paperHeight), new UTF8Encoding(false));
                    break;
                default:
                    throw new LL_Parameter_Exception("The export target '" + target + "' is not supported.");
            }

            var zip = options[LlExportOption.ExportZipHandling] == "1" ? Path.Combine(folder, options[LlExportOption.ExportZipFileName] ?? Path.ChangeExtension(fileName, "zip"))
                : options[LlExportOption.CoreZipArchive] == "1" ? Path.Combine(options[LlExportOption.CoreExportTargetPath] ?? folder, options[LlExportOption.CoreExportTargetFilename] ?? Path.ChangeExtension(fileName, "zip"))
                : null;
            if (zip != null)
            {
                File.Delete(zip);
                using var archive = ZipFile.Open(zip, ZipArchiveMode.Create);
                foreach (var part in written.Distinct())
                {
                    archive.CreateEntryFromFile(part, Path.GetFileName(part));
                }
            }
        }

        private static string Mm(double value)
        {
            return (value / 1000).ToString("0.###", Inv) + "mm";
        }

        private static string PageHtml(PrintedPage page, double paperWidth, double paperHeight, string folder, string picturePrefix, List<string> written)
        {
            var html = new StringBuilder();
            html.AppendFormat(Inv, "<div class=\"ll-page\" id=\"page{0}\" data-page=\"{0}\" style=\"position:relative;width:{1};height:{2};background:#fff;font-family:Arial,sans-serif;font-size:10pt\">", page.Number, Mm(paperWidth), Mm(paperHeight));
            for (var i = 0; i < page.Objects.Count; i++)
            {
                var item = page.Objects[i];
                var style = "position:absolute;left:" + Mm(item.Left) + ";top:" + Mm(item.Top) + ";width:" + Mm(item.Width);
                switch (item.Kind)
                {
                    case "Text":
                        html.Append("<div class=\"ll-text\" style=\"").Append(style).Append("\">");
                        foreach (var line in item.Lines)
                        {
                            html.Append("<div>").Append(WebUtility.HtmlEncode(line)).Append("</div>");
                        }
                        html.Append("</div>");
                        break;
                    case "Table":
                        html.Append("<table class=\"ll-table\" style=\"").Append(style).Append(";border-collapse:collapse\">");
                        foreach (var row in item.Rows)
                        {
                            var cell = row.IsHeader ? "th" : "td";
                            html.Append(row.DrillDown == null ? "<tr>" : "<tr class=\"ll-drilldown\" data-drilldown=\"" + WebUtility.HtmlEncode(row.DrillDown) + "\" style=\"cursor:pointer\">");
                            for (var c = 0; c < row.Cells.Count; c++)
                            {
                                html.Append('<').Append(cell).Append(" style=\"text-align:left;width:").Append(Mm(row.Widths[c])).Append("\">")
                                    .Append(WebUtility.HtmlEncode(row.Cells[c])).Append("</").Append(cell).Append('>');
                            }
                            html.Append("</tr>");
                        }
                        html.Append("</table>");
                        break;
                    default:
                        var picture = "page" + page.Number + "_" + i + ".svg";
                        var pictureFile = Path.Combine(folder, picture);
                        SvgRenderer.Write(pictureFile, item.Width.ToString(Inv), item.Height.ToString(Inv), item.Lines);
                        written.Add(pictureFile);
                        html.Append("<img class=\"ll-picture\" alt=\"").Append(WebUtility.HtmlEncode(item.Name ?? "")).Append("\" src=\"")
                            .Append(WebUtility.HtmlEncode(picturePrefix + picture)).Append("\" style=\"").Append(style).Append(";height:").Append(Mm(item.Height)).Append("\"/>");
                        break;
                }
            }
            html.Append("</div>");
            return html.ToString();
        }

        /// <summary>
        /// The text lines of a page with their positions (x, y from the top, in 1/1000 mm).
        /// </summary>
        private static IEnumerable<(double X, double Y, string Text)> TextRuns(PrintedPage page)
        {
            foreach (var item in page.Objects)
            {
                var y = item.Top;
                foreach (var line in item.Lines)
                {
                    yield return (item.Left, y, line);
                    y += ReportLayout.LineHeight;
                }
                foreach (var row in item.Rows)
                {
                    var x = item.Left;
                    for (var c = 0; c < row.Cells.Count; c++)
                    {
                        yield return (x, y, row.Cells[c]);
                        x += row.Widths[c];
                    }
                    y += ReportLayout.LineHeight;
                }
            }
        }

        private static string Svg(List<PrintedPage> pages, double paperWidth, double paperHeight)
        {
            var svg = new StringBuilder();
            svg.AppendFormat(Inv, "<?xml version=\"1.0\" encoding=\"utf-8\"?><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {2} {3}\">",
                Mm(paperWidth), Mm(paperHeight * pages.Count), paperWidth, paperHeight * pages.Count);
            foreach (var page in pages)
            {
                var offset = paperHeight * (page.Number - 1);
                svg.AppendFormat(Inv, "<rect x=\"0\" y=\"{0}\" width=\"{1}\" height=\"{2}\" fill=\"white\" stroke=\"black\"/>", offset, paperWidth, paperHeight);
                foreach (var run in TextRuns(page))
                {
                    svg.AppendFormat(Inv, "<text x=\"{0}\" y=\"{1}\" font-size=\"3500\">{2}</text>", run.X, offset + run.Y + 4000, WebUtility.HtmlEncode(run.Text));
                }
            }
            svg.Append("</svg>");
            return svg.ToString();
        }

        /// <summary>
        /// A PDF with one page per printed page and the texts in Helvetica.
        /// </summary>
        private static byte[] Pdf(List<PrintedPage> pages, double paperWidth, double paperHeight)
        {
            double Pt(double value) => value / 1000 / 25.4 * 72;
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            foreach (var page in pages)
            {
                var content = new StringBuilder();
                foreach (var run in TextRuns(page))
                {
                    var text = run.Text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                    content.AppendFormat(Inv, "BT /F1 9 Tf {0:0.##} {1:0.##} Td ({2}) Tj ET\n", Pt(run.X), Pt(paperHeight - run.Y - 4000), text);
                }
                var stream = content.ToString();
                objects.Add(string.Format(Inv, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 3 0 R >> >> /Contents {2} 0 R >>",
                    Pt(paperWidth), Pt(paperHeight), objects.Count + 2));
                objects.Add("<< /Length " + Encoding.Latin1.GetByteCount(stream) + " >>\nstream\n" + stream + "endstream");
            }
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append(offset.ToString("0000000000", Inv)).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
