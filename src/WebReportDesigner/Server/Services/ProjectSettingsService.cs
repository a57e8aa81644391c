/*
 * Serves the web report designer's project-level settings by reading from and writing into the
 * current project of a designer instance: decimals, default font and grid, the list of
 * identifiers, unit settings and ruler guides. Each method works directly on the instance's
 * CurrentProject or its Ll object, so changes act on the live project until SaveProject calls the
 * project's Save. Label definitions are parsed from a file beside the main DLL, named from the
 * major version and the language, and a companion method hashes that same file. Most methods
 * return null or false when the instance is null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using evrilix.Reporting;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    internal class ProjectSettingsService : IProjectSettingsService
    {
        public bool SaveProject(IWebReportDesignerInstance instance)
        {
            // Saves under the instance's current repository item ID; the method returns true
            // whenever Save returns without throwing.
            instance.CurrentProject.Save(instance.CurrentRepositoryItemID, true);
            return true;
        }
        public ProjectOptions GetProjectOptions(IWebReportDesignerInstance instance)
        {
            // A null instance yields null rather than an exception, so callers must handle a null
            // options object.
            if (instance == null){ return null; }
            var project = instance.CurrentProject;
           
            var projectSettings = instance.CurrentProject.Settings;
            return new ProjectOptions(projectSettings.Decimals, projectSettings.DefaultFont, project.Layout, projectSettings.InternalId);
        }

        public bool UpdateProjectOptions(IWebReportDesignerInstance instance, ProjectOptions updatedProjectOptions)
        {
            if (instance == null){ return false; }

            // Grid, decimals and font are written straight into the live project; nothing here
            // saves it, so the changes last only once SaveProject runs.
            instance.CurrentProject.Layout.Grid.CopyFrom(updatedProjectOptions.Layout.Grid, false);
            instance.CurrentProject.Settings.SetProperty("Decimals", updatedProjectOptions.Decimals);
            // The incoming color is treated as a BGR hex string and converted to ARGB before
            // copying; this overwrites the color on the caller's options object as well, so
            // passing the same object in twice converts it twice.
            updatedProjectOptions.DefaultFont.Color = ColorHelper.ConvertBGRHexToARGB(updatedProjectOptions.DefaultFont.Color);
            instance.CurrentProject.Settings.DefaultFont.CopyFrom(updatedProjectOptions.DefaultFont, false);

            return true;
        }

        public IReadOnlyCollection<IdentifierObject> GetIdentifiersInProject(IWebReportDesignerInstance instance)
        {
            if (instance == null){ return null; }
            // Entries are appended in a fixed order: sum variables, user variables, collection
            // variables (by name prefix) and report parameters (by identifier); names repeated
            // across groups are all kept.
            var result = new List<IdentifierObject>();
            var project = instance.CurrentProject;

            foreach (var variable in project.SumVariables)
            {
                var identifierObj = new IdentifierObject(variable.Name, EnumIdentifierObjType.SumVariable);
                result.Add(identifierObj);
            }

            foreach (var variable in project.UserVariables)
            {
                var identifierObj = new IdentifierObject(variable.Name, EnumIdentifierObjType.UserVariable);
                result.Add(identifierObj);
            }
            
            foreach (var variable in project.CollectionVariables)
            {
                var identifierObj = new IdentifierObject(variable.NamePrefix, EnumIdentifierObjType.CollectionVariable);
                result.Add(identifierObj);
            }

            foreach (var variable in project.ReportParameters)
            {
                var identifierObj = new IdentifierObject(variable.Identifier, EnumIdentifierObjType.ReportParameter);
                result.Add(identifierObj);
            }
            return result;
        }
        
        public string GetLabelDefinitionsHash(IWebReportDesignerInstance instance)
        {
            var mainDllPath = WebHelper.GetMainDllPath();
            string ltFileName;
            var llVersion = LlCore.LlGetVersion(LlVersion.Major);

            var llLanguage = instance.Ll.Language;
            // The file name combines the major version with a language suffix: German selects 00
            // and any other language 01, so a major version of 30 gives cmll3000.ltpl or
            // cmll3001.ltpl.
            if (llLanguage == LlLanguage.German)
            {
                ltFileName = $"cmll{llVersion}00.ltpl";
            }
            else
            {
                ltFileName = $"cmll{llVersion}01.ltpl";
            }
            
            var ltPlFile = Path.Combine(mainDllPath, ltFileName);

            // A missing file yields an empty string instead of a hash.
            if (!File.Exists(ltPlFile))
            {
                return "";
            }

            // Both this method and GetLabelDefinitions read the file as ISO-8859-1, so the hash
            // covers exactly the text the parser sees.
            var lines = File.ReadAllLines(ltPlFile, Encoding.GetEncoding("ISO-8859-1"));

            var returnValue = "";
            using (MD5 md5 = MD5.Create())
            {
                // The hash is MD5 over the UTF-8 bytes of the lines serialized as a JSON string
                // array, returned as Base64; a change to any line, including the head and tail
                // lines the parser skips, changes it.
                using (MemoryStream memoryStream =
                       new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(lines))))
                {
                    returnValue = Convert.ToBase64String(md5.ComputeHash(memoryStream));
                }
            }

            return returnValue;
        }

        public IReadOnlyCollection<LabelDefinition> GetLabelDefinitions(IWebReportDesignerInstance instance)
        {
            var labelDefinitions = new List<LabelDefinition>();
            
            // Uses the same file name rule as GetLabelDefinitionsHash; a missing file gives an
            // empty list.
            var mainDllPath = WebHelper.GetMainDllPath();
            string ltFileName;
            var llVersion = LlCore.LlGetVersion(LlVersion.Major);

            var llLanguage = instance.Ll.Language;
            if (llLanguage == LlLanguage.German)
            {
                ltFileName = $"cmll{llVersion}00.ltpl";
            }
            else
            {
                ltFileName = $"cmll{llVersion}01.ltpl";
            }
            
            var ltPlFile = Path.Combine(mainDllPath, ltFileName);

            if (!File.Exists(ltPlFile))
            {
                return labelDefinitions;
            }

            var lines = File.ReadAllLines(ltPlFile, Encoding.GetEncoding("ISO-8859-1"));

            string currentGroup = "";
            // Any line containing a bracketed part counts as a group header, and the entries after
            // it take that group until the next header; for '   [Standard]' the two Replace calls
            // leave 'Standard'.
            var regex = new Regex(@"\[.*?\]");
            
            //removes all unnecessary lines at the beginning and the end
            for (int i = 4; i < lines.Length - 4; i++)
            {
                // The loop skips the first four and the last four lines, so a file with eight or
                // fewer lines produces no definitions.
                var line = lines[i];
                if (regex.Match(line).Success)
                {
                    //its a lable group
                    
                    currentGroup = line.Replace("   [", "");
                    currentGroup = currentGroup.Replace("]", "");
                }
                else
                {
                    // Only these exact brace lines are skipped; a brace line with other whitespace
                    // falls through to the entry parser.
                    if (line == "   \t{")
                    {
                        continue;
                    }
                    else if (line == "\t}")
                    {
                        continue;
                    }
                    else if (line == "\t{")
                    {
                        continue;
                    }
                    else
                    {
                        // An entry has the form 'code description=v0,...,v7'; for '\tA1
                        // Sample=63.5,38.1,2.5,0,3,7,7.2,15.1' the code becomes 'A1' and the
                        // description ' Sample' with its leading space kept. A line without '=' or
                        // with fewer than eight values throws, and the exception leaves the
                        // method.
                        string[] keyAndValues = line.Split('=');
                        string[] keyParts = keyAndValues[0].Split(',');
                        string[] values = keyAndValues[1].Split(',');
                        string productCode = keyParts[0].Split(' ')[0].Replace("\t", "");
                        // Replace removes every occurrence of the code text in the key, not only
                        // the leading one.
                        string description = keyAndValues[0].Replace(keyParts[0].Split(' ')[0], "");
                        // The file writes decimal points, so the sizes are parsed with the
                        // invariant culture whatever the server's culture is.
                        float sizeWidth = float.Parse(values[0], CultureInfo.InvariantCulture);
                        float sizeHeight = float.Parse(values[1], CultureInfo.InvariantCulture);
                        float distanceWidth = float.Parse(values[2], CultureInfo.InvariantCulture);
                        float distanceHeight = float.Parse(values[3], CultureInfo.InvariantCulture);
                        // The two counts are parsed with the current culture, unlike the sizes.
                        int labelsPerRow = int.Parse(values[4]);
                        int labelsPerColumn = int.Parse(values[5]);
                        float marginSizeLeftRight = float.Parse(values[6], CultureInfo.InvariantCulture);
                        float marginSizeTopBottom = float.Parse(values[7], CultureInfo.InvariantCulture);
                        // A fresh GUID is assigned on every call, so the same entry gets a
                        // different ID each time the definitions are read.
                        var id = Guid.NewGuid().ToString();
                        var labelDefinition = new LabelDefinition(id, currentGroup, productCode, description, sizeWidth, sizeHeight, distanceWidth,
                            distanceHeight, labelsPerRow, labelsPerColumn, marginSizeLeftRight, marginSizeTopBottom);
                        labelDefinitions.Add(labelDefinition);
                    }
                }
            }

            return labelDefinitions;
        }

        public SettingsModel GetLLSettings(IWebReportDesignerInstance instance)
        {
            // The project unit starts as millimeters, and the Ll unit itself is changed only for
            // the system defaults: the low and high resolution defaults become Millimeter_1_1000
            // and plain SysDefault becomes Millimeter_1_10. Reading the settings therefore changes
            // the instance's unit as a side effect, and only the two inch units report Inch.
            var settingsModel = new SettingsModel(instance.CurrentProject.GetType().Name,
                WebReportDesignerUnit.Millimeter, instance.Ll.Printerless);
            if (instance.Ll.Unit == LlUnits.SysDefault_LoRes || instance.Ll.Unit == LlUnits.SysDefault_HiRes)
            {
                instance.Ll.Unit = LlUnits.Millimeter_1_1000;
                settingsModel.ProjectUnit = WebReportDesignerUnit.Millimeter;
            } else if (instance.Ll.Unit == LlUnits.SysDefault)
            {
                instance.Ll.Unit = LlUnits.Millimeter_1_10;
                settingsModel.ProjectUnit = WebReportDesignerUnit.Millimeter;
            } else if (instance.Ll.Unit == LlUnits.Inch_1_100 || instance.Ll.Unit == LlUnits.Inch_1_1000)
            {
                settingsModel.ProjectUnit = WebReportDesignerUnit.Inch;
            } else
            {
                settingsModel.ProjectUnit = WebReportDesignerUnit.Millimeter;
            }

            return settingsModel;
        }

        public PropertyRulerGuides UpdateAllRulerGuides(IWebReportDesignerInstance instance, RulerGuideListModel guideLists)
        {
            if (instance == null) {  return null; }
            // Both lists are cleared before rebuilding, so guides absent from the model are
            // removed; the null check covers the instance only.
            var rulerGuideObj = instance.CurrentProject.Layout.RulerGuides;
            rulerGuideObj.Vertical.Clear();
            rulerGuideObj.Horizontal.Clear();

            foreach (var guideVertical in guideLists.VerticalList)
            {
                // Each guide is constructed against the target collection, and no Add call
                // follows.
                var ruler = new RulerGuide(rulerGuideObj.Vertical);
                ruler.Position = guideVertical.Position;
                ruler.Locked = guideVertical.Locked;
                ruler.CatchRangePixels = guideVertical.CatchRangePixels;
            }
            
            foreach (var guideHorizontal in guideLists.HorizontalList)
            {
                var ruler = new RulerGuide(rulerGuideObj.Horizontal);
                ruler.Position = guideHorizontal.Position;
                ruler.Locked = guideHorizontal.Locked;
                ruler.CatchRangePixels = guideHorizontal.CatchRangePixels;
            }
            
            return rulerGuideObj;
        }

        public PropertyRulerGuides UpdateRulerGuides(IWebReportDesignerInstance instance, List<RulerGuideModel> guideList, bool useVertical)
        {
            if (instance == null) {  return null; }
            var rulerGuideObj = instance.CurrentProject.Layout.RulerGuides;
            // Horizontal is the default and only useVertical=true selects the vertical list; the
            // other list is left untouched, and the returned object holds both lists.
            var rulerGuideInstance = rulerGuideObj.Horizontal;
            if (useVertical)
            {
                rulerGuideInstance = rulerGuideObj.Vertical;
            }
            rulerGuideInstance.Clear();

            foreach (var guide in guideList)
            {
                var ruler = new RulerGuide(rulerGuideInstance);
                ruler.Position = guide.Position;
                ruler.Locked = guide.Locked;
                ruler.CatchRangePixels = guide.CatchRangePixels;
            }
            return rulerGuideObj;
        }

        public bool SetProjectPropertyRulerGuides(IWebReportDesignerInstance instance, PropertyRulerGuides propertyRulerGuideObject)
        {
            if (instance == null) {  return false; }
            
            // Copies the passed guide object into the project's layout; as with the other setters,
            // nothing is saved here.
            instance.CurrentProject.Layout.RulerGuides.CopyFrom(propertyRulerGuideObject, false);

            return true;
        }
    }
}
