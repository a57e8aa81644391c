// Stand-in for the reporting engine: the place where print and export jobs run.
using System.Collections;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using evrilix.Reporting.Dom;

namespace evrilix.Reporting
{
    /// <summary>
    /// One print of a job: which project, and for a drill-down the relation and the values of the
    /// clicked row. <see cref="Id"/> is the print's TriggerPrintID and the data of its drill-down link.
    /// </summary>
    internal sealed class PrintRequest
    {
        public string Id { get; set; }
        public string ProjectId { get; set; }
        public string RelationName { get; set; }
        public Dictionary<string, object> ParentValues { get; set; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The report parameter values (identifier to contents) this print was last made with.
        /// </summary>
        public ConcurrentDictionary<string, string> ParameterContents { get; } = new ConcurrentDictionary<string, string>();
    }

    /// <summary>
    /// A job started by <see cref="ListLabel.Export"/>; it stays open, addressed by the handle of its
    /// engine instance, until that instance is disposed. Later prints (drill-down, parameters, exports)
    /// continue it through <see cref="ListLabel.TriggerPrint(int, string, string, string, string)"/>.
    /// </summary>
    internal sealed class PrintJob
    {
        private int _lastId;

        public PrintJob(int handle)
        {
            Handle = handle;
        }

        public int Handle { get; }
        public PrintRequest Root { get; set; }
        public ConcurrentDictionary<string, PrintRequest> Requests { get; } = new ConcurrentDictionary<string, PrintRequest>();

        /// <summary>
        /// The print last written into each output folder.
        /// </summary>
        public ConcurrentDictionary<string, PrintRequest> LastPrintByFolder { get; } = new ConcurrentDictionary<string, PrintRequest>(StringComparer.Ordinal);

        public PrintRequest Add(PrintRequest request)
        {
            request.Id = Handle + ":" + Interlocked.Increment(ref _lastId);
            Requests[request.Id] = request;
            return request;
        }
    }

    internal static class ReportEngine
    {
        private static readonly ConcurrentDictionary<int, PrintJob> Jobs = new ConcurrentDictionary<int, PrintJob>();

        /// <summary>
        /// Runs an export job: the project of the configuration is printed to its target file
        /// ("Export.CustomTarget" names another target, e.g. HTML5); the job stays open for TriggerPrint.
        /// </summary>
        public static void Export(ListLabel listLabel, ExportConfiguration configuration)
        {
            var job = new PrintJob(listLabel.Core.Handle);
            job.Root = job.Add(new PrintRequest { ProjectId = configuration.ProjectFile });
            Jobs[job.Handle] = job;
            var target = configuration.ExportOptions["Export.CustomTarget"];
            if (string.IsNullOrEmpty(target))
            {
                target = ExportEnumHelper.GetString(configuration.ExportTarget);
            }
            var options = new ExportOptionCollection();
            foreach (var option in listLabel.ExportOptions.Items.Concat(configuration.ExportOptions.Items))
            {
                options[option.Key] = option.Value;
            }
            var file = Path.GetFullPath(configuration.ExportFile);
            RunJob(listLabel, () => Print(listLabel, job, job.Root, target, Path.GetDirectoryName(file), Path.GetFileName(file), options));
        }

        /// <summary>
        /// Continues the job <paramref name="handle"/> into the given target: <paramref name="data"/> names one
        /// of its prints (a drill-down link or a TriggerPrintID); without data the print last written into
        /// <paramref name="exportPath"/>, else the job's first print, is printed again.
        /// </summary>
        public static void TriggerPrint(ListLabel listLabel, int handle, string data, string target, string exportPath, string fileName, int flags)
        {
            if (!Jobs.TryGetValue(handle, out var job))
            {
                throw new LL_Parameter_Exception("There is no print job " + handle + ".");
            }
            var folder = Path.GetFullPath(exportPath);
            PrintRequest request;
            if (!string.IsNullOrEmpty(data))
            {
                if (!job.Requests.TryGetValue(data, out request))
                {
                    throw new LL_Parameter_Exception("The print job " + handle + " has no print '" + data + "'.");
                }
            }
            else if (!job.LastPrintByFolder.TryGetValue(folder, out request))
            {
                request = job.Root;
            }
            RunJob(listLabel, () => Print(listLabel, job, request, target, folder, fileName, listLabel.ExportOptions));
        }

        /// <summary>
        /// Closes the job of an engine instance that is disposed.
        /// </summary>
        public static void Release(int handle)
        {
            Jobs.TryRemove(handle, out _);
        }

        private static void RunJob(ListLabel listLabel, Action work)
        {
            var core = listLabel.Core;
            core.ResetAbort();
            core.IsPrinting = true;
            try
            {
                work();
                if (core.AbortRequested)
                {
                    throw new LL_User_Aborted_Exception();
                }
                // Raised while the job still counts as printing, so no caller sees a job that
                // neither prints nor has finished.
                listLabel.OnPrintingFinished();
            }
            finally
            {
                core.IsPrinting = false;
            }
        }

        private static void Print(ListLabel listLabel, PrintJob job, PrintRequest request, string target, string folder, string fileName, ExportOptionCollection options)
        {
            Directory.CreateDirectory(folder);
            var project = OpenProject(listLabel, request.ProjectId);
            ProjectBase.SetActiveProject(listLabel, project);
            var values = new Dictionary<string, object>(request.ParentValues, StringComparer.OrdinalIgnoreCase);
            CollectReportParameters(listLabel, request, project, values);
            var pages = ReportLayout.Build(listLabel, job, request, project, values);
            ReportWriter.Write(listLabel, project, pages, target, folder, fileName, options);
            job.LastPrintByFolder[folder] = request;
        }

        /// <summary>
        /// Opens a project by repository id (or, without such an item, as a file written by SaveCopyAs).
        /// </summary>
        private static ProjectBase OpenProject(ListLabel listLabel, string projectId)
        {
            var repository = listLabel.FileRepository;
            if (repository != null && !string.IsNullOrEmpty(projectId) && repository.ContainsItem(projectId))
            {
                ProjectBase project;
                switch (listLabel.Core.LlUtilsGetProjectType(projectId))
                {
                    case LlProject.Label:
                        project = new ProjectLabel(listLabel);
                        break;
                    case LlProject.Card:
                        project = new ProjectCard(listLabel);
                        break;
                    default:
                        project = new ProjectList(listLabel);
                        break;
                }
                project.Open(projectId, LlDomFileMode.Open, LlDomAccessMode.ReadOnly);
                return project;
            }
            if (!string.IsNullOrEmpty(projectId) && File.Exists(projectId))
            {
                using var file = File.OpenRead(projectId);
                return ProjectBase.ReadFrom(file, listLabel);
            }
            throw new ListLabelException("The project '" + projectId + "' was not found.");
        }

        #region report parameters

        /// <summary>
        /// Raises ReportParametersCollected with the project's parameters, their choices from the data and
        /// their errors, as long as the handler asks to search again (ReSearchReportParameters, or
        /// FilterExpressionParameterError after it changed the values through the active project); then
        /// ReportParametersCollectionFinished. A cancel aborts the job, an error nobody cancelled fails it.
        /// The values go into <paramref name="values"/> under the parameters' identifiers.
        /// </summary>
        private static void CollectReportParameters(ListLabel listLabel, PrintRequest request, ProjectBase project, Dictionary<string, object> values)
        {
            if (project.ReportParameters.Count == 0)
            {
                return;
            }
            foreach (var parameter in project.ReportParameters)
            {
                if (request.ParameterContents.TryGetValue(parameter.Identifier, out var contents))
                {
                    parameter.CurrentContents = contents;
                }
            }
            for (var round = 0; ; round++)
            {
                var collected = new List<ReportParameterWithData>();
                var dependencies = new Dictionary<string, IEnumerable>();
                var errors = new List<KeyValuePair<ReportParameterWithData, string>>();
                foreach (var parameter in project.ReportParameters)
                {
                    collected.Add(DescribeParameter(listLabel, project, parameter, dependencies, out var value, out var error));
                    values[parameter.Identifier] = value;
                    if (error != null)
                    {
                        errors.Add(new KeyValuePair<ReportParameterWithData, string>(collected[collected.Count - 1], error));
                    }
                }
                var e = new ReportParametersCollectedEventArgs(request.Id, collected, dependencies)
                {
                    NeedDataError = string.Join("\n", errors.Select(x => x.Key.Label + ": " + x.Value)),
                    ParameterToErrorTextMapping = string.Join("%0a", errors.Select(x => x.Key.Guid + "=" + x.Value))
                };
                listLabel.OnReportParametersCollected(e);
                if ((e.ReturnType == ReportParametersCollectedReturnType.ReSearchReportParameters
                    || e.ReturnType == ReportParametersCollectedReturnType.FilterExpressionParameterError) && round < 10)
                {
                    continue;
                }
                if (e.ReturnType == ReportParametersCollectedReturnType.CancelPreviewOrExport)
                {
                    throw new LL_User_Aborted_Exception();
                }
                if (!string.IsNullOrEmpty(e.NeedDataError))
                {
                    throw new ListLabelException(e.NeedDataError);
                }
                listLabel.OnReportParametersCollectionFinished(e);
                foreach (var parameter in project.ReportParameters)
                {
                    request.ParameterContents[parameter.Identifier] = parameter.CurrentContents;
                }
                return;
            }
        }

        private static ReportParameterWithData DescribeParameter(ListLabel listLabel, ProjectBase project, ReportParameter parameter, Dictionary<string, IEnumerable> dependencies, out object value, out string error)
        {
            error = null;
            var described = new ReportParameterWithData
            {
                Guid = parameter.Id.Trim('{', '}'),
                ParentGuid = string.IsNullOrEmpty(parameter.ParentId) ? null : parameter.ParentId.Trim('{', '}'),
                Name = parameter.Identifier,
                Label = ReportLayout.Evaluate(listLabel, parameter.Prompt, null, 1),
                MultipleChoice = parameter.MultipleChoice,
                MayBeEmpty = parameter.MayBeEmpty,
                SourceMode = ReportParameterSourceMode.EditableText,
                SourceType = ReportParameterSourceType.String,
                ControlType = ReportParameterControlType.String,
                VisibleInControlGroup = true,
                VisibleInPreviewPane = true,
                MatchPattern = parameter.MatchPattern,
                ValidationFailedHint = parameter.ValidationFailedHint
            };

            // Choices: the distinct values of the key field in the data; for a dependent parameter also the
            // keys that each value of the parent field allows.
            var allowedByParent = new Dictionary<string, IEnumerable>();
            if (!string.IsNullOrEmpty(parameter.ChoiceKeyField))
            {
                foreach (var row in ReportLayout.RowsOfField(listLabel, parameter.ChoiceKeyField))
                {
                    var key = ExpressionText.ToDisplayString(ReportLayout.FieldValue(row, parameter.ChoiceKeyField));
                    if (!described.Choices.Any(c => c.Key == key))
                    {
                        var text = string.IsNullOrEmpty(parameter.ChoiceTextField) ? key : ExpressionText.ToDisplayString(ReportLayout.FieldValue(row, parameter.ChoiceTextField));
                        described.Choices.Add(new KeyValuePair<string, string>(key, text));
                    }
                    if (described.ParentGuid != null && !string.IsNullOrEmpty(parameter.ParentField))
                    {
                        var parentKey = ExpressionText.ToDisplayString(ReportLayout.FieldValue(row, parameter.ParentField));
                        if (!allowedByParent.TryGetValue(parentKey, out var keys))
                        {
                            allowedByParent[parentKey] = keys = new List<string>();
                        }
                        ((List<string>)keys).Add(key);
                    }
                }
                if (described.ParentGuid != null)
                {
                    dependencies[described.Guid] = allowedByParent;
                }
            }

            string text2;
            if (parameter.MultipleChoice)
            {
                value = parameter.CurrentContents;
                text2 = parameter.CurrentContents ?? "";
                described.Selection.AddRange(text2.Split(';').Where(s => s.Length > 0));
            }
            else
            {
                var evaluator = new ExpressionEvaluator(listLabel, false);
                if (!evaluator.TryEvaluate(parameter.CurrentContents ?? "", out value, out _, out var evaluationError))
                {
                    value = parameter.CurrentContents;
                    error = evaluationError;
                }
                text2 = ExpressionText.ToDisplayString(value);
                described.Selection.Add(parameter.CurrentContents ?? "");
            }

            var parts = parameter.MultipleChoice ? described.Selection : new List<string> { text2 };
            if (error == null)
            {
                var parent = project.ReportParameters.FirstOrDefault(p => p.Id == parameter.ParentId);
                var parentValue = parent == null ? "" : ExpressionText.ToDisplayString(ExpressionText.ToValue(parent.CurrentContents));
                // A value must match the pattern, be one of the choices and one that the parent's value
                // allows (an empty parent value allows all); an empty value needs MayBeEmpty.
                var valid = text2.Length == 0
                    ? parameter.MayBeEmpty
                    : (string.IsNullOrEmpty(parameter.MatchPattern) || parts.All(p => Regex.IsMatch(p, parameter.MatchPattern)))
                        && (described.Choices.Count == 0 || parts.All(p => described.Choices.Any(c => c.Key == p)))
                        && (described.ParentGuid == null || parentValue.Length == 0
                            || (allowedByParent.TryGetValue(parentValue, out var keys) && parts.All(p => ((List<string>)keys).Contains(p))));
                if (!valid)
                {
                    error = string.IsNullOrEmpty(parameter.ValidationFailedHint) ? StringTable.Get(35200) : parameter.ValidationFailedHint;
                }
            }
            return described;
        }

        #endregion
    }
}
