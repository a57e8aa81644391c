using System.Collections.Generic;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.Helper
{
    public static partial class DataRetrievalHelper
    {
        /// <summary>
        /// Walks the engine's enumeration that starts at <paramref name="enumHandle"/> (from
        /// LlEnumGetFirstVar or LlEnumGetFirstConstant) and adds each entry to the tree in
        /// <paramref name="variables"/>: a dotted name such as "LL.Scheme.BackgroundFillMode" gives
        /// the groups "LL" and "Scheme" and the leaf "BackgroundFillMode". A leaf's Name is the full
        /// name and its Type the entry's type; a group's Name is the dotted path up to it. Entries
        /// whose groups already exist are added to those groups.
        /// </summary>
        private static void GetVariables(ListLabel ll, nint enumHandle, List<DataStructureVariable> variables)
        {
            // A node above the top level, so AppendVariable can add top-level groups to the list.
            var root = new DataStructureVariable(string.Empty, variables);

            while (enumHandle != 0)
            {
                ll.Core.LlEnumGetEntry(enumHandle, out string name, out LlFieldType fieldType);

                string[] parts = name.Split('.');
                DataStructureVariable current = root;
                for (int i = 0; i < parts.Length; i++)
                {
                    var newVar = new DataStructureVariable(parts[i], new List<DataStructureVariable>());
                    if (i == parts.Length - 1)
                    {
                        newVar.Name = name;
                        newVar.Type = ConvertToLlExprType(fieldType);
                    }
                    else
                    {
                        newVar.Name = string.Join(".", parts, 0, i + 1);
                    }
                    current = AppendVariable(newVar, current, false);
                }

                enumHandle = ll.Core.LlEnumGetNextEntry(enumHandle, LlFieldType.User);
            }
        }
    }
}
