/*
 * Builds an LcModel cost-data tree from one of three sources (an .xlsx workbook, a results JSON
 * file, or in-memory LcBasicFields lines) and writes a node tree back out to an Excel workbook.
 * The public Import overloads map an import target to a private helper. That helper gathers the
 * project's locked row UUIDs and existing development names, pauses the memento system, and passes
 * everything to LcNative34WorkBookImportManager. The manager first turns every source into an NPOI
 * IWorkbook and then parses it in one place, attaching each row's node according to its indent
 * column. Export goes through LcNative34WorkbookExportManager, using every
 * SpreadSheet34NodeValueTypes name as a header. The remaining members are cell, row and tree
 * helpers used around these paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using FluentValidation;
using LcaBygHelpers;
using LcModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.Formula;
using NPOI.SS.UserModel;

//Warning disabled for switch missing no sections. 
#pragma warning disable CS8524
namespace LccByg3.Utils
{
    /// <summary>
    /// Static helpers and extension methods; the nested import manager and the format enum live
    /// inside so they can reach the private row and format checks.
    /// </summary>
    public static class LcSpreadsheetUtils
    {
        /// <summary>
        /// Extension method, so it can be called on a null reference: the null check comes first. A
        /// string cell is empty when it holds only whitespace, so "  " gives true. Numeric,
        /// boolean, formula and error cells always count as filled, even when a formula yields an
        /// empty string. Blank and any other cell type count as empty.
        /// </summary>
        public static bool CellIsNullOrEmpty(this ICell cell)
        {
            if (cell is null) return true;
            switch (cell.CellType)
            {
                case CellType.String: return string.IsNullOrWhiteSpace(cell.StringCellValue);
                case CellType.Numeric:
                case CellType.Boolean:
                case CellType.Formula:
                case CellType.Error:
                    return false;
                case CellType.Blank:
                default:
                    return true;
            }
        }
        /// <summary>
        /// NPOI's LastCellNum is one past the last cell, so the loop covers FirstCellNum up to
        /// LastCellNum - 1. A value of zero or below means the row holds no cells. Unlike
        /// CellIsNullOrEmpty, this uses ToString, so a cell holding " " counts as content and makes
        /// the row non-empty.
        /// </summary>
        private static bool CheckIfRowIsEmpty(IRow? row)
        {
            if (row == null) return true;
            if (row.LastCellNum <= 0) return true;
            for (int cellNum = row.FirstCellNum; cellNum < row.LastCellNum; cellNum++)
            {
                ICell? cell = row.GetCell(cellNum);
                if (  cell is not null 
                    && cell.CellType != CellType.Blank 
                    && (!string.IsNullOrEmpty(cell.ToString()))) return false;
            }
            return true;
        }
        /// <summary>
        /// Chooses the source format from the filename alone. A null or empty name means the
        /// caller's LcBasicFields lines are the source. A .json extension in any case (for example
        /// "out.JSON") selects the results JSON. Any other extension, including ".xls", is opened
        /// as an .xlsx workbook.
        /// </summary>
        private static WorkBookImportManagerformats Determineformat(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return WorkBookImportManagerformats.LcBasicFields;
            if (Path.GetExtension(filename).ToLower() == ".json") return WorkBookImportManagerformats.File_LCAbygResutsJson51;
            return WorkBookImportManagerformats.File_LCCbygSpreadsheet40;
        }
        /// <summary>
        /// The three sources the import manager can turn into an IWorkbook before parsing.
        /// </summary>
        public enum WorkBookImportManagerformats
        {
            File_LCCbygSpreadsheet40,
            File_LCAbygResutsJson51,//Lca Byg results file
            LcBasicFields,//The core data structure used to communicate to LC.
        }
        /// <summary>
        /// The importTarget match is an exact, case-sensitive string comparison. "sources" imports
        /// without wrapping; "version" passes wrapInBaseNodes as true, which also skips the UUID
        /// checks in ImportFromWorkbook. Any other value, such as "Sources", returns null without
        /// touching the file or the project.
        /// </summary>
        public static LcModel.LcNode? Import(string filename, IEnumerable<LcBasicFields> lines,
            LcModel.LcProject project, string importTarget)
        {
            switch (importTarget)
            {
                    
                case "sources":
                    return ImportSpreadSheet34ToSources(filename, lines, project, false);
                case "version":
                    return ImportSpreadSheet34ToSources(filename, lines, project,true);
                default: break;                   
            }
            return null;
        }
        /// <summary>
        /// Same target mapping as the filename overload. Here the separate extension, not a
        /// filename, chooses the format. With an empty extension the stream is not read at all, and
        /// the lines are used instead.
        /// </summary>
        public static LcModel.LcNode? Import(System.IO.Stream stream,string fileExtension, IEnumerable<LcBasicFields> lines,
            LcModel.LcProject project, string importTarget)
        {
            switch (importTarget)
            {
                case "sources":
                    return ImportSpreadSheet34ToSources(stream, fileExtension, lines, project, false);
                case "version":
                    return ImportSpreadSheet34ToSources(stream, fileExtension, lines, project, true);
                default: break;
            }
            return null;
        }
        /// <summary>
        /// The three lookups are deferred LINQ queries built before the pause, not copies. They
        /// read the project whenever they are enumerated during the import. Either name lookup can
        /// be null when the project lacks that collection.
        /// </summary>
        private static LcModel.LcNode? ImportSpreadSheet34ToSources(Stream stream,string fileExtension, IEnumerable<LcBasicFields> lines,
            LcModel.LcProject project, bool wrapInBaseNodes)
        {
            IEnumerable<Guid> existingLockedGuids = GetLockedSourcesGuids(project);
            IEnumerable<string> existingIndexDevelGuids = GetIndexDevelopmentNames(project);
            IEnumerable<string> existingImpactDevelGuids = GetImpactDevelopmentNames(project);
            // Pausing before the import and resuming in finally brackets the whole node build. The
            // memento system is restarted whether the import returns a node or throws.
            try
            {
                //Temporary pause the memento system
                LccMementoContainer.PauseMementoSystem();
                //Import from file os string
                return LcNative34WorkBookImportManager.Import(stream, fileExtension, lines,existingLockedGuids, existingIndexDevelGuids, existingImpactDevelGuids, wrapInBaseNodes);
            }
            catch (Exception)
            {

                // Rethrowing with a bare throw keeps the original exception and stack trace for
                // the caller, such as the ERR_ codes raised by the parser; the finally block still
                // runs first.
                throw;
            }
            finally
            {
                // Runs on success and on every exception path, so the memento system is never left
                // paused by this call.
                LccMementoContainer.ResumeMementoSystem();
            }   
        }
        /// <summary>
        /// Filename counterpart of the stream helper. It has the same lookups and the same
        /// pause/resume bracket, and differs only in how the manager gets its source.
        /// </summary>
        private static LcModel.LcNode? ImportSpreadSheet34ToSources(string filename, IEnumerable<LcBasicFields> lines,
            LcModel.LcProject project, bool wrapInBaseNodes)
        {
            IEnumerable<Guid> existingLockedGuids = GetLockedSourcesGuids(project);
            IEnumerable<string> existingIndexDevelGuids = GetIndexDevelopmentNames(project);
            IEnumerable<string> existingImpactDevelGuids = GetImpactDevelopmentNames(project);
            try
            {
                //Temporary pause the memento system
                LccMementoContainer.PauseMementoSystem(); 
                //Import from file os string
                return LcNative34WorkBookImportManager.Import(filename, lines, existingLockedGuids, existingIndexDevelGuids, existingImpactDevelGuids,wrapInBaseNodes);
            }
            catch (Exception)
            {

                // Rethrown unchanged so callers see the parser's own message; resuming still
                // happens in finally.
                throw;
            }
            finally
            {
                LccMementoContainer.ResumeMementoSystem();
            }   
        }

        /// <summary>
        /// Returns null when the project has no ImpactScenarios; ImportFromWorkbook then creates no
        /// impact validator and skips that check. Otherwise it yields the Name of every entry in
        /// the Flats of the first child, lazily.
        /// </summary>
        private static IEnumerable<string>? GetImpactDevelopmentNames(LcModel.LcProject project)
        {
            var iscenarios = project.ImpactScenarios;
            if (iscenarios == null) return null;
            return iscenarios.Children[0].Flats.Select(x => x.Name!);//Get a list of names for the extisting impactdevelopments
        }

        /// <summary>
        /// Returns null when the project has no DevelopmentSets; otherwise the names from the first
        /// child's Flats, as a deferred query.
        /// </summary>
        private static IEnumerable<string>? GetIndexDevelopmentNames(LcModel.LcProject project)
        {
            var devsets = project.DevelopmentSets;
            if (devsets == null) return null;
            return devsets.Children[0].Flats.Select(x => x.Name!);//Get a list of names for the extisting indexdevelopments
        }

        /// <summary>
        /// Turns every supported source into an NPOI IWorkbook first, so that ImportFromWorkbook is
        /// the single parser whatever the input format was.
        /// </summary>
        public  class LcNative34WorkBookImportManager
        {
            /// <summary>
            /// The LcBasicFields and JSON branches both go through BasicToSheetConverter, so JSON
            /// results are parsed exactly like basic-field lines. Only the spreadsheet branch reads
            /// the stream as .xlsx. The stream is not closed here and stays with the caller.
            /// </summary>
            public static LcModel.LcNode? Import(Stream stream,string fileExtension, IEnumerable<LcBasicFields> basicfieldlines,
            IEnumerable<Guid> existingGuids, IEnumerable<string> existingDevsetNames, IEnumerable<string> existingImpactsetNames, bool wrapInBaseNodes)
            {
                IWorkbook wb;
                // The extension may come with or without its leading dot; see
                // DetermineformatFromExtension.
                var f = DetermineformatFromExtension(fileExtension);
                if (f == WorkBookImportManagerformats.LcBasicFields)
                {
                    wb = SpreadsheetIO.BasicToSheetConverter.BasicFieldsToWorkbook(basicfieldlines);
                }
                else if (f == WorkBookImportManagerformats.File_LCAbygResutsJson51)
                {
                    wb = SpreadsheetIO.BasicToSheetConverter.BasicFieldsToWorkbook(LcaBygResultsJsonReader.ReadResultsJson(stream));
                }
                else
                {
                    wb = new XSSFWorkbook(stream, false);//When opening any shared formulas files, all shared formulas but the most top one will not have the formulas and return 0.
                    // Evaluating every formula cell before parsing stores computed results in the
                    // cells. Later reads of names, types and values from formula cells then see
                    // those results.
                    BaseFormulaEvaluator.EvaluateAllFormulaCells(wb);
                }
                return ImportFromWorkbook(wb, existingGuids, existingDevsetNames, existingImpactsetNames, wrapInBaseNodes);
                
            }
            /// <summary>
            /// Lowercases and strips leading dots before comparing. So ".JSON" becomes "json" and
            /// selects the results JSON, while "xlsx" and ".xlsx" both fall through to the
            /// spreadsheet format. An empty or null extension means the basic-field lines are used.
            /// </summary>
            private static WorkBookImportManagerformats DetermineformatFromExtension(string extension)
            {
                if (string.IsNullOrEmpty(extension)) return WorkBookImportManagerformats.LcBasicFields;
                if (extension.ToLower().TrimStart('.') == "json") return WorkBookImportManagerformats.File_LCAbygResutsJson51;
                return WorkBookImportManagerformats.File_LCCbygSpreadsheet40;
            }

            /// <summary>
            /// Same three branches as the stream overload, but the format comes from the outer
            /// Determineformat on the full filename. The file is opened read-only, with
            /// FileShare.Read so that other readers are not blocked.
            /// </summary>
            public static LcModel.LcNode? Import(string filename,  IEnumerable<LcBasicFields> basicfieldlines,
           IEnumerable<Guid> existingGuids, IEnumerable<string> existingDevsetNames, IEnumerable<string> existingImpactsetNames, bool wrapInBaseNodes)
            {
                IWorkbook wb;
                switch (LcSpreadsheetUtils.Determineformat(filename))
                {
                    case WorkBookImportManagerformats.LcBasicFields:
                        wb = SpreadsheetIO.BasicToSheetConverter.BasicFieldsToWorkbook(basicfieldlines);
                        break;
                    case WorkBookImportManagerformats.File_LCAbygResutsJson51:
                        wb = SpreadsheetIO.BasicToSheetConverter.BasicFieldsToWorkbook(LcaBygResultsJsonReader.ReadResultsJson(filename));
                        break;
                    case WorkBookImportManagerformats.File_LCCbygSpreadsheet40:
                    default:
                        FileStream stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                        wb = new XSSFWorkbook(stream, false);//When opening any shared formulas files, all shared formulas but the most top one will not have the formulas and return 0.
                        BaseFormulaEvaluator.EvaluateAllFormulaCells(wb);
                        // The workbook is already loaded and its formulas evaluated, so the file
                        // is closed before parsing begins.
                        stream.Close();
                        break;
                }
                return ImportFromWorkbook(wb, existingGuids, existingDevsetNames, existingImpactsetNames, wrapInBaseNodes);               
            }
            
            /// <summary>
            /// Sheets before the first one named root (in any case) are ignored; from that sheet
            /// on, every sheet is parsed with its own header map. Each non-empty row passes
            /// validation. Its type column then picks a node kind, and its first filled column
            /// gives the indent that decides where the node is attached. Problems end the import by
            /// throwing an exception whose message is an ERR_ code or the joined validator
            /// messages.
            /// </summary>
            private static LcModel.LcNode? ImportFromWorkbook(IWorkbook wb,
                IEnumerable<Guid> existingGuids, IEnumerable<string> existingDevsetNames, IEnumerable<string> existingImpactsetNames, bool wrapInBaseNodes)
            {
                // The development-name validator is always built. The impact-name validator exists
                // only when impact names are known, so impact checks are skipped for projects
                // without impact scenarios.
                StringExistsValidator? sea = new StringExistsValidator(existingDevsetNames);
                StringExistsValidator? sea2 = existingImpactsetNames == null?null:new StringExistsValidator(existingImpactsetNames);
                GuidCollisionValidator? sga = new GuidCollisionValidator();
                ColumnHeadersValidator? sva = new ColumnHeadersValidator();
                SpreadSheetRowValidator? sra = new SpreadSheetRowValidator();
                EmptyMaintainValidator? semv = new EmptyMaintainValidator();

                //Parse LcNode   
                LcNode? currentNode = null;
                // childTree is the node made from a root row and is what the method returns.
                // currentNode is the insertion point that moves down into groups and back up as
                // indents shrink. indent carries over from one row to the next when a row has no
                // name cell.
                LcCostdataBreakdown? childTree = null;
                int indent = 0;
                bool rootSheetFound = false;
               
                for (int s = 0; s < wb.NumberOfSheets; s++)
                {
                    // Example: a name found in column 2 gives indent 2 on the first sheet, but
                    // indent 3 on any later sheet, because every sheet after index 0 adds one.
                    var sheetOffset = s > 0 ? 1 : 0; // The has one column less than other sheets 
                  
                    // Built fresh for each sheet, so columns may be in a different order on each
                    // sheet.
                    Dictionary<string, int> collumnIndexDic = new Dictionary<string, int>();
                    ISheet worksheet = wb.GetSheetAt(s);
                    // Once the root sheet is found the flag stays set, so all later sheets are
                    // parsed regardless of their names. A root sheet whose last and first row
                    // indexes are equal, for example one with only a header in row 0, is rejected.
                    if (!rootSheetFound && worksheet.SheetName.ToLower() == "root")
                    {
                        rootSheetFound = true;
                        if (worksheet.LastRowNum - worksheet.FirstRowNum == 0) throw new Exception("ERR_ROOT_HAS_NO_ROWS");
                    }
                    if (rootSheetFound)
                    {
                        //Get header row
                        IRow headerRow = worksheet.GetRow(0);
                        // A sheet without a row 0 is skipped entirely, header checks included.
                        if (headerRow != null)
                        { 
                            for (int c = headerRow.FirstCellNum; c < headerRow.LastCellNum; c++)
                            {
                                ICell headerCell = headerRow.GetCell(c);
                                if (!headerCell.CellIsNullOrEmpty())
                                {
                                    string t = headerCell.StringCellValue;
                                    // When a header name repeats, the later column wins. For
                                    // example, "Name" in columns 2 and 5 maps to 5.
                                    if (collumnIndexDic.ContainsKey(t))
                                    {
                                        collumnIndexDic[t] = c;
                                    }
                                    else
                                    {
                                        collumnIndexDic.Add(t, c);
                                    }
                                }
                            }
                            // A UUID column changes two things below: it is skipped when searching
                            // for the name cell, and it lowers the indent by one.
                            bool hasGuid = collumnIndexDic.ContainsKey(SpreadSheet34NodeValueTypes.UUID.ToString());
                            // FluentValidation's ToString("~") joins all error messages with "~",
                            // so every header problem appears in one exception message.
                            var rowHeaderValidationResult = sva.Validate(collumnIndexDic);
                            if (!rowHeaderValidationResult.IsValid) throw new Exception(rowHeaderValidationResult.ToString("~"));
                            
                            //loop through each row in worksheet
                            for (int r = 1; r <= worksheet.LastRowNum; r++)
                            {
                                IRow row = worksheet.GetRow(r);
                                if (!CheckIfRowIsEmpty(row))
                                {
                                    // The row validator gets the row together with the header map.
                                    // Its messages are prefixed with the sheet name so the failing
                                    // sheet can be found.
                                    var rowValuesValidationResult = sra.Validate((row, collumnIndexDic));
                                    if (!rowValuesValidationResult.IsValid) 
                                        throw new Exception(worksheet.SheetName + ": " + rowValuesValidationResult.ToString("~"));
                                    var type = row.GetCell(collumnIndexDic[SpreadSheet34NodeValueTypes.Type.ToString()]).StringCellValue.ToLower();


                                    string name = "";
                                    // Scans the header's column range and skips the UUID column.
                                    // The first cell with a non-empty string becomes the name and
                                    // fixes the indent. If no cell qualifies, the name stays ""
                                    // and the previous row's indent is reused.
                                    for (int i = headerRow.FirstCellNum; i < headerRow.LastCellNum; i++)//Find the first not null as the cname
                                    {
                                        ICell c = row.GetCell(i);
                                        if (c is not null)
                                        {
                                            if (hasGuid)
                                            {
                                                if (c.ColumnIndex == collumnIndexDic[SpreadSheet34NodeValueTypes.UUID.ToString()]) continue;
                                            }
                                            name = c.StringCellValue;
                                            if (!string.IsNullOrEmpty(name))
                                            {
                                                // Example: on sheet index 1 with a UUID column, a
                                                // name in column 3 gives 3 + 1 - 1 = 3; on sheet 0
                                                // without a UUID column, the same cell gives 3.
                                                indent = i+sheetOffset;
                                                if(hasGuid) indent--;
                                                break;
                                            }
                                        }
                                    }
                                    // Kept in its original case, while the switch cases are
                                    // lowercase. A row typed "Group" matches no case and adds no
                                    // node.
                                    var sourceType = row.GetCell(collumnIndexDic[SpreadSheet34NodeValueTypes.Type.ToString()]).StringCellValue;
                                    
                                    
                                    //Validation 1: if a UUID exists then check that is valid and that it is unique
                                    if (hasGuid && !wrapInBaseNodes)
                                    {
                                        string guidString = LcNative34NodeFactory.GetStringOrNull(row, collumnIndexDic, SpreadSheet34NodeValueTypes.UUID.ToString());
                                        if (!string.IsNullOrEmpty(guidString))
                                        {
                                            Guid guid;
                                            try
                                            {

                                                // Any parse failure of the text, for example a value
                                                // with too few hex digits, is reported as
                                                // ERR_GUID_FORMAT_NOT_VALID instead of the framework
                                                // exception.
                                                guid = new Guid(guidString);
                                            }
                                            catch (Exception)
                                            {
                                                throw new Exception("ERR_GUID_FORMAT_NOT_VALID");
                                            }
                                            // The parsed UUID is checked together with the
                                            // locked-row UUIDs gathered from the project.
                                            var sgv = sga.Validate((guid, existingGuids));
                                            if (!sgv.IsValid) throw new Exception(sgv.ToString("~"));
                                        }
                                    }
                                    //Validation 2: check that the indexdevelopment exists
                                    string indexDev = LcNative34NodeFactory.GetStringOrNull(row, collumnIndexDic, SpreadSheet34NodeValueTypes.IndexDevelopment.ToString());
                                        // A blank index development cell skips the check; a filled
                                        // one must pass the development-name validator.
                                        if(!string.IsNullOrEmpty(indexDev))
                                    {
                                        var sev = sea.Validate(indexDev);
                                        if (!sev.IsValid) throw new Exception("ERR_INDEXDEVELOPMENT_NOT_FOUND");
                                    }
                                    //Validation 3: check that the impactdevelopment exists
                                    string impactDev = LcNative34NodeFactory.GetStringOrNull(row, collumnIndexDic, SpreadSheet34NodeValueTypes.ImpactDevelopment.ToString());
                                    // Checked only when both the cell is filled and impact names
                                    // were available.
                                    if (!string.IsNullOrEmpty(impactDev) && sea2 is not null)
                                    {
                                        var sev = sea2.Validate(impactDev);
                                        if (!sev.IsValid) throw new Exception("ERR_IMPACTDEVELOPMENT_NOT_FOUND");
                                    }

                                    // a basic-fields sheet writes a top group's rows at the group's own indent
                                    if (sourceType != "root" && sourceType != "group")
                                        while (currentNode.Depth >= indent && currentNode.Depth > 1) currentNode = currentNode.Parent!;
                                    // Before this point, rows of every type other than root and
                                    // group climb from currentNode while its Depth is at least the
                                    // indent, stopping at Depth 1. Example: currentNode at Depth 3
                                    // and a row with indent 2 climb to Depth 2, then to Depth 1,
                                    // and stop there, so the row is added under the Depth 1 node.
                                    switch (sourceType)
                                    {
                                        // A root row creates the returned breakdown, sets HasLCA,
                                        // and clears the Type value "root". It becomes the
                                        // insertion point. A later root row would replace
                                        // childTree, and only the last one is returned.
                                        case "root":
                                            childTree = AddGeneralNode<LcModel.LcCostdataBreakdown>(row, name, collumnIndexDic);
                                            childTree.HasLCA = true;
                                            if (childTree.Type == "root") childTree.Type = null;
                                            currentNode = childTree;
                                            continue;
                                        // Groups climb while Depth is at least the indent, with no
                                        // Depth 1 floor, then attach and become the insertion
                                        // point. Example: current Depth 2 and group indent 2 climb
                                        // to Depth 1, add the group there, and move into it.
                                        case "group":
                                            var group = AddGeneralNode<LcModel.LcGroup>(row, name, collumnIndexDic);
                                            group.Start = LcNative34NodeFactory.GetIntegerOrNull(row, collumnIndexDic, SpreadSheet34NodeValueTypes.Start.ToString());
                                            group.End = LcNative34NodeFactory.GetIntegerOrNull(row, collumnIndexDic, SpreadSheet34NodeValueTypes.End.ToString());
                                            group.MaintenanceInterval = LcNative34NodeFactory.GetIntegerOrNull(row, collumnIndexDic, SpreadSheet34NodeValueTypes.MaintenanceInterval.ToString());
                                            group.RestoreInterval = LcNative34NodeFactory.GetIntegerOrNull(row, collumnIndexDic, SpreadSheet34NodeValueTypes.RestoreInterval.ToString());
                                            while (currentNode.Depth >= indent)
                                            {
                                                currentNode = currentNode.Parent!;
                                            }
                                            currentNode.AddChild(group, -1);
                                            currentNode = group;
                                            continue;
                                        // One row carries the whole life cycle: acquire, maintain,
                                        // an optional second maintain, restore and end-of-life
                                        // nodes, all attached under the acquire node. Whenever a
                                        // factory result has children, its first child becomes the
                                        // attach point, so modules go beneath it.
                                        case "acquiremaintainrestore":
                                            var sumr_row = AddGeneralNode<LcModel.LcRow>(row, name, collumnIndexDic);
                                            
                                            var sumr_aquire = LcNative34NodeFactory.Create_AcquireNode(row, collumnIndexDic,wrapInBaseNodes);
                                            sumr_row.AddChild(sumr_aquire, -1);
                                            if (sumr_aquire.Children.Any())
                                            {
                                                sumr_aquire = sumr_aquire.Children[0];
                                            }
                                            // HasLCA is set true when the root row is read, so
                                            // every row built after a root row receives its GWP
                                            // modules.
                                            if (childTree.HasLCA)
                                            {
                                                var sumr_module1 = LcNative34NodeFactory.AddLcaModule(row, collumnIndexDic, wrapInBaseNodes, SpreadSheet34NodeValueTypes.A1_3_GWP);
                                                sumr_aquire.AddChild(sumr_module1, -1);
                                            }
                                            
                                            var sumr_maintain = LcNative34NodeFactory.Create_MaintainNode(row, collumnIndexDic, wrapInBaseNodes, "");
                                            sumr_aquire.AddChild(sumr_maintain, -1);
                                            if (sumr_maintain.Children.Any())
                                            {
                                                sumr_maintain = sumr_maintain.Children[0];
                                            }
                                            if (childTree.HasLCA)
                                            {
                                                var sumr_module2 = LcNative34NodeFactory.AddLcaModule(row, collumnIndexDic, wrapInBaseNodes, SpreadSheet34NodeValueTypes.B2_GWP);
                                                sumr_maintain.AddChild(sumr_module2, -1);
                                            }
                                            // Built from the "2" variant of the maintain columns.
                                            // It is attached, with its B2_GWP2 module, only when
                                            // the empty-maintain validator fails for it; a passing
                                            // result drops it.
                                            var sumr_maintain_emtyCheck = LcNative34NodeFactory.Create_MaintainNode(row, collumnIndexDic, wrapInBaseNodes, "2");
                                            if (!semv.Validate(sumr_maintain_emtyCheck).IsValid)
                                            {
                                                sumr_aquire.AddChild(sumr_maintain_emtyCheck, -1);
                                                if (sumr_maintain_emtyCheck.Children.Any())
                                                {
                                                    sumr_maintain_emtyCheck = sumr_maintain_emtyCheck.Children[0];
                                                }
                                                if (childTree.HasLCA)
                                                {
                                                    var sumr_module3 = LcNative34NodeFactory.AddLcaModule(row, collumnIndexDic, wrapInBaseNodes, SpreadSheet34NodeValueTypes.B2_GWP2);
                                                    sumr_maintain_emtyCheck.AddChild(sumr_module3, -1);
                                                }
                                                
                                            }
                                            // The restore node collects three modules (B4, C3 and
                                            // C4 GWP); end of life gets only D_GWP.
                                            var sumr_restore = LcNative34NodeFactory.Create_RestoreNode(row, collumnIndexDic, wrapInBaseNodes);
                                            sumr_aquire.AddChild(sumr_restore, -1);
                                            if (sumr_restore.Children.Any())
                                            {
                                                sumr_restore = sumr_restore.Children[0];
                                            }
                                            if (childTree.HasLCA)
                                            {
                                                var sumr_module4 = LcNative34NodeFactory.AddLcaModule(row, collumnIndexDic, wrapInBaseNodes, SpreadSheet34NodeValueTypes.B4_GWP);
                                                sumr_restore.AddChild(sumr_module4, -1);
                                                var sumr_module5 = LcNative34NodeFactory.AddLcaModule(row, collumnIndexDic, wrapInBaseNodes, SpreadSheet34NodeValueTypes.C3_GWP);
                                                sumr_restore.AddChild(sumr_module5, -1);
                                                var sumr_module6 = LcNative34NodeFactory.AddLcaModule(row, collumnIndexDic, wrapInBaseNodes, SpreadSheet34NodeValueTypes.C4_GWP);
                                                sumr_restore.AddChild(sumr_module6, -1);
                                            }
                                            var sumr_eol = LcNative34NodeFactory.Create_EolNode(row, collumnIndexDic, wrapInBaseNodes);
                                            sumr_aquire.AddChild(sumr_eol, -1);
                                            if (sumr_eol.Children.Any())
                                            {
                                                sumr_eol = sumr_eol.Children[0];
                                            }
                                            if (childTree.HasLCA)
                                            {
                                                var sumr_module7 = LcNative34NodeFactory.AddLcaModule(row, collumnIndexDic, wrapInBaseNodes, SpreadSheet34NodeValueTypes.D_GWP);
                                                sumr_eol.AddChild(sumr_module7, -1);
                                            }
                                            // Attached only after all children are built.
                                            // currentNode does not move into a row, so following
                                            // rows at the same indent become its siblings.
                                            currentNode.AddChild(sumr_row, -1);
                                            continue;
                                        // Acquire, manage, cost, income and cleaning rows all
                                        // follow one pattern: an LcRow holding the single node
                                        // from its factory, added under currentNode, with no LCA
                                        // modules.
                                        case "acquire":
                                            var acquire = AddGeneralNode<LcModel.LcRow>(row, name, collumnIndexDic);
                                            var aquire_Aquire = LcNative34NodeFactory.Create_AcquireNode(row, collumnIndexDic, wrapInBaseNodes);
                                            acquire.AddChild(aquire_Aquire, -1);
                                            currentNode.AddChild(acquire, -1);
                                            continue;
                                        case "manage":
                                            var manage = AddGeneralNode<LcModel.LcRow>(row, name, collumnIndexDic);
                                            var manage_Manage = LcNative34NodeFactory.Create_ManageNode(row, collumnIndexDic, wrapInBaseNodes);
                                            manage.AddChild(manage_Manage, -1);
                                            currentNode.AddChild(manage, -1);
                                            continue;
                                        case "nonrecurringcost":
                                            var nonrecurringcost = AddGeneralNode<LcModel.LcRow>(row, name, collumnIndexDic);
                                            var nonrecurringcost_Cost = LcNative34NodeFactory.Create_NonrecurringCostNode(row, collumnIndexDic, wrapInBaseNodes);
                                            nonrecurringcost.AddChild(nonrecurringcost_Cost, -1);
                                            currentNode.AddChild(nonrecurringcost, -1);
                                            continue;
                                        case "income":
                                            var income = AddGeneralNode<LcModel.LcRow>(row, name, collumnIndexDic);
                                            var income_Cost = LcNative34NodeFactory.Create_IncomeNode(row, collumnIndexDic, wrapInBaseNodes);
                                            income.AddChild(income_Cost, -1);
                                            currentNode.AddChild(income, -1);
                                            continue;
                                        case "nonrecurringincome":
                                            var nonrecurringincome = AddGeneralNode<LcModel.LcRow>(row, name, collumnIndexDic);
                                            var nonrecurringincome_Cost = LcNative34NodeFactory.Create_NonrecurringIncomeNode(row, collumnIndexDic, wrapInBaseNodes);
                                            nonrecurringincome.AddChild(nonrecurringincome_Cost, -1);
                                            currentNode.AddChild(nonrecurringincome, -1);
                                            continue;
                                        // Unlike the life-cycle row, the B6 and B7 modules go
                                        // directly on the factory result, with no first-child
                                        // step.
                                        case "supply":
                                            var supply = AddGeneralNode<LcModel.LcRow>(row, name, collumnIndexDic);
                                            var supplyx = LcNative34NodeFactory.Create_SupplyNode(row, collumnIndexDic, wrapInBaseNodes);
                                            if (childTree.HasLCA)
                                            {
                                                var supply_mod1 = LcNative34NodeFactory.AddLcaModule(row, collumnIndexDic, wrapInBaseNodes, SpreadSheet34NodeValueTypes.B6_GWP);
                                                supplyx.AddChild(supply_mod1, -1);
                                                var supply_mod2 = LcNative34NodeFactory.AddLcaModule(row, collumnIndexDic, wrapInBaseNodes, SpreadSheet34NodeValueTypes.B7_GWP);
                                                supplyx.AddChild(supply_mod2, -1);
                                            }
                                            supply.AddChild(supplyx, -1);
                                            currentNode.AddChild(supply, -1);
                                            continue;
                                        case "cleaning":
                                            var cleaning = AddGeneralNode<LcModel.LcRow>(row, name, collumnIndexDic);
                                            var cleaning_Cost = LcNative34NodeFactory.Create_CleaningNode(row, collumnIndexDic, wrapInBaseNodes);
                                            cleaning.AddChild(cleaning_Cost, -1);
                                            currentNode.AddChild(cleaning, -1);
                                            continue;
                                        // Criteria become LcCriterion nodes rather than rows, with
                                        // an integer Amount and a text Comment.
                                        case "criterion":
                                            LcNode criterion = AddGeneralNode<LcModel.LcCriterion>(row, name, collumnIndexDic);
                                            criterion.Amount = LcNative34NodeFactory.GetIntegerOrNull(row, collumnIndexDic, SpreadSheet34NodeValueTypes.Amount.ToString());
                                            criterion.Comment = LcNative34NodeFactory.GetStringOrNull(row, collumnIndexDic, SpreadSheet34NodeValueTypes.Comment.ToString());
                                            currentNode.AddChild(criterion, -1);
                                            continue;
                                    }
                                }
                            }
                        }
                    }                  
                }

                // One error for a workbook with no sheet named root; another for a root sheet and
                // its following sheets that held no row of type root.
                if (!rootSheetFound) throw new Exception("ERR_NOTVALID_LCCSHEET");
                if (childTree == null) throw new Exception("ERR_NOROWSFOUND");
                return childTree;
            }
            /// <summary>
            /// Creates T through its parameterless constructor and copies the columns common to
            /// every node type. Each filled classification code (SfB, BIMTypeCode, BBR, BOSSINF)
            /// becomes an LcFacet. Example: SfB and BBR filled give one LcAttributes child with two
            /// facets, in the order SfB, BBR.
            /// </summary>
            private static T AddGeneralNode<T>(IRow row, string cname, Dictionary<string, int> indexDic) where T : LcNode
            {
                T node = Activator.CreateInstance<T>();
                
                node.UUIDAsText = LcNative34NodeFactory.GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.UUID.ToString());
                node.Name = cname;
                node.Type = LcNative34NodeFactory.GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Type.ToString());
                node.Label = LcNative34NodeFactory.GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Label.ToString());
                node.Code = LcNative34NodeFactory.GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Code.ToString());
                var sfbCode = LcNative34NodeFactory.GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.SfBCode.ToString());
                if (!string.IsNullOrEmpty(sfbCode))
                {
                    // The LcAttributes child is added only when Attributes is still null, so that
                    // every facet on the node is meant to share one attributes child.
                    if (node.Attributes == null) node.AddChild(new LcAttributes());
                    node.Attributes!.AddChild(new LcFacet() { Name = "SfB", Code = sfbCode });
                }
                var bimtypeCode = LcNative34NodeFactory.GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BIMTypeCode.ToString());
                if (!string.IsNullOrEmpty(bimtypeCode))
                {
                    if (node.Attributes == null) node.AddChild(new LcAttributes());
                    node.Attributes!.AddChild(new LcFacet() { Name = "BIMTypeCode", Code = bimtypeCode});
                }
                var bbrCode = LcNative34NodeFactory.GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BBRCode.ToString());
                if (!string.IsNullOrEmpty(bbrCode))
                {
                    if (node.Attributes == null) node.AddChild(new LcAttributes());
                    node.Attributes!.AddChild(new LcFacet() { Name = "BBR", Code = bbrCode });
                }
                var bossinfCode = LcNative34NodeFactory.GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.BOSSINFCode.ToString());
                if (!string.IsNullOrEmpty(bossinfCode))
                {
                    if (node.Attributes == null) node.AddChild(new LcAttributes());
                    node.Attributes!.AddChild(new LcFacet() { Name = "BOSSINF", Code = bossinfCode });
                }
                node.Indexdevelopment = LcNative34NodeFactory.GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.IndexDevelopment.ToString());
                node.ImpactDevelopment = LcNative34NodeFactory.GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.ImpactDevelopment.ToString());
                
                node.Material = LcNative34NodeFactory.GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Material.ToString());
                node.Task = LcNative34NodeFactory.GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Task.ToString());
                node.Units = LcNative34NodeFactory.GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Units.ToString());                
                node.Description = LcNative34NodeFactory.GetStringOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Description.ToString());
                // Information has its own getter, unlike the plain text columns around it.
                node.Information = LcNative34NodeFactory.GetInformationOrNull(row, indexDic, SpreadSheet34NodeValueTypes.Information.ToString());
                return node;
            }           
        }
        /// <summary>
        /// Headers are all SpreadSheet34NodeValueTypes names in declaration order. AddNode starts
        /// at the given node with null context and level 0, and the string returned by SaveToFiles
        /// is passed straight back.
        /// </summary>
        public static string SaveProjectToExcelFile(LcNode node, string path)
        {
            var saver = new LcNative34WorkbookExportManager(path, node);
            List<string> headers = System.Enum.GetNames(typeof(SpreadSheet34NodeValueTypes)).ToList();
            saver.AddNode(saver.WorkBook, null, null, node, 0, headers);
            return saver.SaveToFiles();
        }
        /// <summary>
        /// Same export as the file version, but the workbook is written to a stream that is
        /// returned to the caller.
        /// </summary>
        public static Stream SaveProjectToExcelStream(LcNode node)
        {
            var saver = new LcNative34WorkbookExportManager(node);
            List<string> headers = System.Enum.GetNames(typeof(SpreadSheet34NodeValueTypes)).ToList();
            saver.AddNode(saver.WorkBook, null, null, node, 0, headers);
            return saver.SaveToStream();//Save the data to this memory stream.
        }
        /// <summary>
        /// Hides every column whose enum Description lacks "Minimal". This applies on the sheet
        /// named exactly "Root" (case-sensitive here) and on every sheet after it. Example: a value
        /// described as "Minimal;Full" stays visible. A value without a DescriptionAttribute is
        /// described by its own name, so it is hidden unless that name contains "Minimal".
        /// </summary>
        private static void HideUserColumns(IWorkbook workBook)
        {
            List<string> hiddenColumnNames = new List<string>();
            foreach (var s in System.Enum.GetValues(typeof(SpreadSheet34NodeValueTypes)))
            {
                if (!DescriptionAttr(s).Contains("Minimal")) hiddenColumnNames.Add(s.ToString());

            }
            bool switchOn = false;
            for (int i = 0; i < workBook.NumberOfSheets; i++)
            {
                ISheet sheet = workBook.GetSheetAt(i);
                if (sheet.SheetName == "Root") switchOn = true;
                if (switchOn)
                {
                    //get a IEnumerable string for the header values
                    IRow tHeader = sheet.GetRow(0);
                    if (tHeader != null)
                    {
                        for (int j = tHeader.FirstCellNum; j < tHeader.LastCellNum; j++)
                        {
                            string h = tHeader.GetCell(j).StringCellValue;
                            if (hiddenColumnNames.Contains(h))
                            {
                                sheet.SetColumnHidden(j, true);
                            }
                            
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Finds the field whose name matches source.ToString() and returns its first
        /// DescriptionAttribute text, or else that name. It returns null when no field has that
        /// name, for example an enum value outside the declared members, whose ToString gives
        /// digits.
        /// </summary>
        public static string DescriptionAttr<T>(this T source)
        {
            FieldInfo? fi = source.GetType().GetField(source.ToString()!);
            if (fi == null) return null;

            DescriptionAttribute[]? attributes = (DescriptionAttribute[])fi.GetCustomAttributes(
                typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Any())
            {
                return attributes.First().Description;
            }

            return source.ToString()!;
        }
        /// <summary>
        /// Takes top-level breakdowns marked Locked, flattens each with all its descendants, and
        /// drops empty Guids. The result is a deferred query, re-evaluated against the project each
        /// time it is enumerated.
        /// </summary>
        public static IEnumerable<Guid> GetLockedSourcesGuids(LcProject project)
        {
            var nodes = project.CostDataBreakdowns.Children.Where(x => x.Locked == true);
            IEnumerable<Guid> ids = GetFlatRows(nodes).Select(x => x.UUID).Where(g=>g!=Guid.Empty);
            return ids;
        }
        /// <summary>
        /// Lazy pre-order walk: each node is followed by its descendants. Example: A with children
        /// B (holding C) and D yields A, B, C, D.
        /// </summary>
        public static IEnumerable<LcNode> GetFlatRows(IEnumerable<LcNode> nodes)
        {
            return nodes.SelectMany(x => new[] { x }.Concat(GetFlatRows(x.Children)));
        }
        public static string ExportDataTableToExcelFile(string filename, DataSet ds)
        {
            return null;
        }
        /// <summary>
        /// Returns the node at position index among the Flats entries of type T, or null when there
        /// are no more than index matches. Example: index 0 with no matches gives Count 0 &lt;= 0,
        /// so null.
        /// </summary>
        public static LcNode? GetChildNodeByType<T>(this LcNode node,int index = 0)
        {
            var filtered = node.Flats?.Where(x => x is T);
            if (filtered?.Count() <= index) return null;
            return filtered!.ToList()[index];
        }
        /// <summary>
        /// Walks down from node and stops at the first LcRow on each path without looking inside
        /// rows. It returns the largest indent reached, or the given maxindent when no row is
        /// found. Example: called with (0, 0) on a group holding a row and a subgroup with a row
        /// gives max(1, 2) = 2.
        /// </summary>
        public static int GetDepestRowIndent(this LcNode node,int indent,int maxindent)
        {
            if (node is LcRow) return indent;
            foreach (var child in node.Children)
            {
                maxindent = Math.Max(GetDepestRowIndent(child, indent + 1, maxindent),maxindent);
            }
            return maxindent;
        }
        /// <summary>
        /// Returns the parent only when it is an LcBaseNode; any other parent, or no node, gives
        /// null.
        /// </summary>
        internal static LcBaseNode? GetBaseNodeThatWrapsThis(this LcNode? node) 
        {
            if (node == null)
                return null;
            return node.Parent as LcBaseNode;
        }
        /// <summary>
        /// Returns the first LcModule in the node's Flats whose Code equals code in an exact,
        /// case-sensitive match, or null when none does.
        /// </summary>
        internal static LcModule? GetFirstModule(this LcNode? node, string code)
        {
            if (node == null)
                return null;

            var result = node.Flats?.Where(x => x is LcModule && x.Code == code);
            if (!result!.Any())
                return null;
            return result.First() as LcModule;

        }
        /// <summary>
        /// Rounds every non-null value in decimal columns of all tables to whole numbers.
        /// Math.Round on a decimal rounds midpoints to even, so 2.5 becomes 2 and 3.5 becomes 4.
        /// Columns of other types are left as they are.
        /// </summary>
        public static void RoundAllValues(DataSet ds)
        {
            foreach (DataTable dt in ds.Tables)
            {
                foreach (DataColumn column in dt.Columns)
                {
                    if (column.DataType.Equals(typeof(decimal)))
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            if (row[column] != DBNull.Value)
                            {
                                row[column] = Math.Round(Convert.ToDecimal(row[column]), 0);
                            }
                        }
                    }
                }
            }
        }
    }
}
#pragma warning restore CS8524
