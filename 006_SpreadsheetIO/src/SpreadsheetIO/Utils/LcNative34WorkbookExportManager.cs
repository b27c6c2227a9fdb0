using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Humanizer;
using LcModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace LccByg3.Utils;

#nullable disable
/// <summary>
/// The <see cref="LcNative34WorkbookExportManager"/> is used to
/// Export an LcAccountplan to an Excelworkbook
/// </summary>
public class LcNative34WorkbookExportManager
{
    /// <summary>
    /// The Constructor that takes a path String for the target to export the workbook to and a LcNode
    /// where the LcNode must be the root <see cref="LcRow"/>
    /// </summary>
    /// <param name="path">The target where we want to save the Workbook</param>
    /// <param name="node">The <see cref="LcNode"/> tree which must be an <see cref="LcRow"/> otherwise we can not write.</param>
    public LcNative34WorkbookExportManager(string path, LcNode node)
    {
        Path = path;
        WorkBook = new XSSFWorkbook();
    }

    /// <summary>
    /// The Constructor that takes a LcNode where the LcNode must be the root <see cref="LcRow"/>
    /// </summary>
    /// <param name="node">The <see cref="LcNode"/> tree which must be an <see cref="LcRow"/> otherwise we can not write.</param>
    public LcNative34WorkbookExportManager(LcNode node)
    {
        Path = null;
        WorkBook = new XSSFWorkbook();
    }

    /// <summary>
    /// Save To the specified file 
    /// </summary>
    /// <returns>
    /// An Exceptions message as a String if any otherwise null
    /// </returns>
    public string SaveToFiles()
    {
        //Before we save we set the style
        StyleWorkBook(WorkBook);
        AutoFit(WorkBook);
        try
        {
            using var fs = File.Create(Path);
            WorkBook.Write(fs, false);
        }
        catch (Exception e)
        {
            return e.Message;
        }

        return null;
    }

    /// <summary>
    /// Save to a Memorystream only containing the bytes of the Excel Workbook
    /// no fileinfo needs to be sotred in the Stream.
    /// </summary>
    /// <returns>The created <see cref="MemoryStream"/> containing the bytes</returns>
    public MemoryStream SaveToStream()
    {
        //before we save we set the style
        StyleWorkBook(WorkBook);
        AutoFit(WorkBook);

        var ms = new MemoryStream();
        //We may dispose on the WorkBook but keep the resources.
        WorkBook.Write(ms, true);
        ms.Position = 0;
        return ms;
    }
    /// <summary>
    /// Styles an Excel WorkBook
    /// </summary>
    /// <param name="wb"></param>
    void StyleWorkBook(IWorkbook wb)
    {
        try
        {

            var sheetStyle = wb.CreateCellStyle();
            sheetStyle.FillForegroundColor = IndexedColors.LightGreen.Index;
            sheetStyle.FillPattern = FillPattern.SolidForeground;
            var startstyling = false;
            //Simply iterate the sheets setting the style.
            for (var ix = 0; ix < wb.NumberOfSheets; ix++)
            {   
                //All sheets are created and then all sheets are populated
                //so we can fetch the sheet
                var sheet = wb.GetSheetAt(ix);
                //So we start styling from the root sheet.
                if (sheet.SheetName.ToLower() == "root")
                {
                    startstyling = true;
                }

                if (startstyling)
                {
                    // which column contains Type values
                    var indxType = -1;
                    var idxIndexDev = -1;
                    var idxImpactDev = -1;
                    foreach (var cell in sheet.GetRow(0))
                    {
                        if (!cell.CellIsNullOrEmpty() && cell.StringCellValue == SpreadSheet34NodeValueTypes.Type.ToString())
                        {
                            indxType = cell.ColumnIndex;
                        }
                        if (!cell.CellIsNullOrEmpty() && cell.StringCellValue == SpreadSheet34NodeValueTypes.IndexDevelopment.ToString())
                        {
                            idxIndexDev = cell.ColumnIndex;
                        }

                        if (!cell.CellIsNullOrEmpty() && cell.StringCellValue == SpreadSheet34NodeValueTypes.ImpactDevelopment.ToString())
                        {
                            idxImpactDev = cell.ColumnIndex;
                        }
                    }
                    // get a fresh helper bound to the sheet (safer than reusing an outer one)
                    var dvHelper = new XSSFDataValidationHelper((XSSFSheet)sheet);

                    //Should we add a drop down to the Type column?
                    if (indxType != -1)
                    {
                        // Create a constraint backed by a formula that reads the list you store in Variables
                        CellRangeAddressList addressList = new CellRangeAddressList(
                            sheet.FirstRowNum + 1,   // skip header row in the sheet
                            sheet.LastRowNum,
                            indxType,
                            indxType);
                        var constraint = (XSSFDataValidationConstraint)dvHelper.CreateFormulaListConstraint("=Variables!$F$2:$F$13");
                        var dataValidation = (XSSFDataValidation)dvHelper.CreateValidation(constraint, addressList);
                        sheet.AddValidationData(dataValidation);
                    }
                    //Should we add a drop down to the IndexDevelopment column?
                    if (idxIndexDev != -1)
                    {
                        // Create a constraint backed by a formula that reads the list you store in Variables
                        CellRangeAddressList addressList = new CellRangeAddressList(
                            sheet.FirstRowNum + 1,   // skip header row in the sheet
                            sheet.LastRowNum,
                            idxIndexDev,
                            idxIndexDev);
                        var constraint = (XSSFDataValidationConstraint)dvHelper.CreateFormulaListConstraint("=Variables!$I$2:$I$12");
                        var dataValidation = (XSSFDataValidation)dvHelper.CreateValidation(constraint, addressList);
                        sheet.AddValidationData(dataValidation);
                    }

                    //Should we add a drop down to the ImpactDevelopment column?
                    if (idxImpactDev != -1)
                    {
                        // Create a constraint backed by a formula that reads the list you store in Variables
                        CellRangeAddressList addressList = new CellRangeAddressList(
                            sheet.FirstRowNum + 1,   // skip header row in the sheet
                            sheet.LastRowNum,
                            idxImpactDev,
                            idxImpactDev);
                        var constraint = (XSSFDataValidationConstraint)dvHelper.CreateFormulaListConstraint("=Variables!$L$2:$L$6");
                        var dataValidation = (XSSFDataValidation)dvHelper.CreateValidation(constraint, addressList);
                        sheet.AddValidationData(dataValidation);
                    }

                    // Get the existing header row object for header row.
                    var listofstrings = new List<string>();
                    var headerrow = sheet.GetRow(0);
                    if (headerrow is not null && headerrow.Cells is not null)
                    {
                        foreach (var cell in headerrow.Cells)
                        {
                            listofstrings.Add(cell.StringCellValue);
                        }

                        var str = listofstrings.ToArray();
                        //for each row we style every cell according to basis allocation
                        for (var r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
                        {
                            var row = sheet.GetRow(r);
                            foreach (var cell in row.Cells)
                            {
                                if (str[cell.ColumnIndex].Contains("Base"))
                                {
                                    cell.CellStyle = sheetStyle;
                                }
                            }
                        }
                    }

                }
            }
        }
        catch (Exception)
        {
            throw;
        }
    }
    /// <summary>
    /// Automatically sets the width of each hearder column to fit
    /// </summary>
    /// <param name="wb"></param>
    void AutoFit(IWorkbook wb)
    {
        for (var ix = 0; ix < wb.NumberOfSheets; ix++)
        {
            //get the sheet
            var sheet = wb.GetSheetAt(ix);
            //get the headers
            var headerrow = sheet.GetRow(0);
            if (headerrow is not null)
            {
                for (var c = headerrow.FirstCellNum; c <= headerrow.LastCellNum; c++)
                {
                    sheet.AutoSizeColumn(c);

                }

            }
        }
    }
    /// <summary>
    /// The target path of the exported file.
    /// If path is null we can not export to files.
    /// </summary>
    public string Path { get; }
    /// <summary>
    /// The workbook to be exported and styled.
    /// </summary>
    public IWorkbook WorkBook { get; set; }


    /// <summary>
    /// Adds a <see cref="LcNode"/> Recursively including its children to the <see cref="IWorkbook"/>
    /// </summary>
    /// <param name="workbook">The Excelworkbook to add the node to.</param>
    /// <param name="sheet">The excelsheet to add the node to.</param>
    /// <param name="indexDic">The dictionary containing columnheaders and there index</param>
    /// <param name="node">The current LcNode to be added</param>
    /// <param name="indent">The rowindent in the LC Tree</param>
    /// <param name="columnHeaders">the headers we need to search for based on values in the dictionairy</param>

    public void AddNode(IWorkbook workbook, ISheet sheet, Dictionary<string, int> indexDic, LcNode node, int indent, List<string> columnHeaders)
    {
        switch (indent)
        {
            case 0:

                AddInfoSheet(workbook);

                (sheet, indexDic) = AddWorkbookSheet(workbook, columnHeaders);
                //So we added the headers in the new sheet when we created 
                //it lets add the data for root at indent = 1

                AddDataNode(workbook, sheet, indexDic, node, 1, columnHeaders, "root");
                //A row's parts are written on its own line, as below a group's rows, and get no sheet
                if (node is LcRow) indent++;
                break;
            case 1:

                if (node is LcRow)
                {
                    AddDataNode(workbook, sheet, indexDic, node, indent, columnHeaders);
                }
                else if (node is LcCriterion)
                    AddDataNode(workbook, sheet, indexDic, node, indent, columnHeaders);
                else
                {
                    var depestindex = node.GetDepestRowIndent(0, 0);
                    Dictionary<string, int> indx;
                    (sheet, indx) = AddSheetNode(workbook, node, depestindex, columnHeaders);
                    if (indx is not null)
                    {
                        indexDic = indx;
                    }
                    AddDataNode(workbook, sheet, indexDic, node, indent, columnHeaders);
                }

                break;
            default:
                AddDataNode(workbook, sheet, indexDic, node, indent, columnHeaders);
                break;
        }
        indent++;
        foreach (var nod in node.Children)
        {
            AddNode(workbook, sheet, indexDic, nod, indent, columnHeaders);
        }

    }
    /// <summary>
    /// Adds the Node itself as ISheet to the workbook
    /// </summary>
    /// <param name="workbook">The workbook</param>
    /// <param name="node">The <see cref="LcNode"/></param>
    /// <param name="rowindent"></param>
    /// <param name="sheetheaders">The list containing the headers for the sheet</param>
    public (ISheet, Dictionary<string, int>) AddSheetNode(IWorkbook workbook, LcNode node, int rowindent, List<string> sheetheaders)
    {
        var (sheet, indexDic) = GetOrCreateSheet(workbook, node, rowindent, sheetheaders);
        return (sheet, indexDic);
    }
    /// <summary>
    /// Adds the Node Data itself to the sheet.
    /// </summary>
    /// <param name="workbook">The workbook the sheet is in</param>
    /// <param name="sheet">ISheet binding</param>
    /// <param name="indexDic">the Dictionairy containing the column headings and there indices</param>
    /// <param name="node">The <see cref="LcNode"/> under evaluation</param>
    /// <param name="indent">The indentation of the node within the underlying LcAccountplan Tree</param>
    /// <param name="columnHeaders">The list of headers we want to respect</param>
    /// <param name="type">The type to write for the node</param>
    public void AddDataNode(IWorkbook workbook, ISheet sheet, Dictionary<string, int> indexDic, LcNode node, int indent, List<string> columnHeaders, string type = null)
    {
        var lastrowidx = sheet.LastRowNum;
        if (node is LcGroup)
        {
            var newrow = sheet.CreateRow(lastrowidx + 1);
            AddRow(newrow, node, indexDic, indent, columnHeaders, "group");
        }
        else if (node is LcRow)
        {
            var newrow = sheet.CreateRow(lastrowidx + 1);
            AddRow(newrow, node, indexDic, indent, columnHeaders);
        }
        else if (node is LcCriterion)
        {
            var newrow = sheet.CreateRow(lastrowidx + 1);
            AddRow(newrow, node, indexDic, indent, columnHeaders);
        }
        else if (node is LcAccountplan || node is LcCostdataBreakdown || node is LcVersion || node is LcCriteria)
        {
            var newrow = sheet.CreateRow(lastrowidx + 1);
            AddRow(newrow, node, indexDic, 1, columnHeaders, type);
        }
    }
    /// <summary>
    /// Adds the LcNode as a excelRow to sheet.
    /// </summary>
    /// <param name="r">The row we want to add to</param>
    /// <param name="node">The LcNode we want to add.
    /// This may be of arbitrary type, but there is a switch statemnet
    /// treating a few specially like restore,maintaince,income and so forth.
    /// </param>
    /// <param name="indexDic">the Dictionary of header snames adn index</param>
    /// <param name="indent">the rowindent we want to respect</param>
    /// <param name="columnHeaders">The list of headers we want to respect</param>
    /// <param name="type">This is the string of the teh Type</param>
    public void AddRow(IRow r, LcNode node, Dictionary<string, int> indexDic, int indent, List<string> columnHeaders, string type = null)
    {
        if (string.IsNullOrEmpty(type))
        {
            type = node.Type;
        }

        LcNode nod = null;
        LcNode baseNod = null;
        LcNode maintainNode = null;
        LcNode baseMaintainNode = null;
        LcNode maintainNode2 = null;
        LcNode baseMaintainNode2 = null;
        LcNode restoreNode = null;
        LcNode baseRestoreNode = null;

        LcNode baseA1_3Node = null;
        LcModule modA1_3 = null;

        LcNode baseB2Node = null;
        LcModule modB2 = null;
        LcNode baseB2Node2 = null;
        LcModule modB2_2 = null;

        LcNode baseB4Node = null;
        LcModule modB4 = null;

        LcNode baseB6Node = null;
        LcModule modB6 = null;

        LcNode baseB7Node = null;
        LcModule modB7 = null;

        LcNode baseC1Node = null;
        LcModule modC1 = null;
        LcNode baseC2Node = null;
        LcModule modC2 = null;
        LcNode baseC3Node = null;
        LcModule modC3 = null;
        LcNode baseC4Node = null;
        LcModule modC4 = null;
        LcNode baseDNode = null;
        LcModule modD = null;

        switch (type)
        {
                case "acquiremaintainrestore":
                    nod = node.GetChildNodeByType<LcAcquire>(0);
                    maintainNode = node.GetChildNodeByType<LcMaintain>(0);
                    maintainNode2 = node.GetChildNodeByType<LcMaintain>(1);
                    restoreNode = node.GetChildNodeByType<LcRestore>(0);

                    baseNod = nod.GetBaseNodeThatWrapsThis();
                    baseMaintainNode = maintainNode.GetBaseNodeThatWrapsThis();
                    baseMaintainNode2 = maintainNode2.GetBaseNodeThatWrapsThis();
                    baseRestoreNode = restoreNode.GetBaseNodeThatWrapsThis();

                    modA1_3 = nod.GetFirstModule("A1_3");
                    baseA1_3Node = modA1_3.GetBaseNodeThatWrapsThis();

                    modB2 = maintainNode.GetFirstModule("B2");
                    baseB2Node = modB2.GetBaseNodeThatWrapsThis();
                    modB2_2 = maintainNode2.GetFirstModule("B2");
                    baseB2Node2 = modB2_2.GetBaseNodeThatWrapsThis();


                    modB4 = restoreNode.GetFirstModule("B4");
                    baseB4Node = modB4.GetBaseNodeThatWrapsThis();
                    modC1 = restoreNode.GetFirstModule("C1");
                    baseC1Node = modC1.GetBaseNodeThatWrapsThis();
                    modC2 = restoreNode.GetFirstModule("C2");
                    baseC2Node = modC2.GetBaseNodeThatWrapsThis();
                    modC3 = restoreNode.GetFirstModule("C3");
                    baseC3Node = modC3.GetBaseNodeThatWrapsThis();
                    modC4 = restoreNode.GetFirstModule("C4");
                    baseC4Node = modC4.GetBaseNodeThatWrapsThis();
                    modD = nod.GetFirstModule("D");
                    baseDNode = modD.GetBaseNodeThatWrapsThis();
                    break;
                case "manage":
                    nod = node.GetChildNodeByType<LcManage>(0);
                    baseNod = nod.GetBaseNodeThatWrapsThis();
                    break;
                case "cleaning":
                    nod = node.GetChildNodeByType<LcCleaning>(0);
                    baseNod = nod.GetBaseNodeThatWrapsThis();
                    break;
                case "supply":
                    nod = node.GetChildNodeByType<LcSupply>(0);
                    baseNod = nod.GetBaseNodeThatWrapsThis();

                    modB6 = nod.GetFirstModule("B6");
                    baseB6Node = modB6.GetBaseNodeThatWrapsThis();
                    modB7 = nod.GetFirstModule("B7");
                    baseB7Node = modB7.GetBaseNodeThatWrapsThis();

                    break;

                case "acquire":
                    nod = node.GetChildNodeByType<LcAcquire>(0);
                    baseNod = nod.GetBaseNodeThatWrapsThis();

                    //Modul A1-3
                    modA1_3 = nod.GetFirstModule("A1_3");
                    baseA1_3Node = modA1_3.GetBaseNodeThatWrapsThis();
                    break;

                case "nonrecurringcost":

                    nod = node.GetChildNodeByType<LcNonrecurringCost>(0);
                    baseNod = nod.GetBaseNodeThatWrapsThis();
                    break;
                case "income":
                    nod = node.GetChildNodeByType<LcIncome>(0);
                    baseNod = nod.GetBaseNodeThatWrapsThis();
                    break;

                case "nonrecurringincome":
                    nod = node.GetChildNodeByType<LcNonRecurringIncome>(0);
                    baseNod = nod.GetBaseNodeThatWrapsThis();
                    break;
                case "criterion":
                    nod = node;
                    break;

                case "group":
                    nod = node;
                    maintainNode = node;
                    restoreNode = node;
                    break;


        }

        foreach (var h in columnHeaders)
        {
            ICell c = null;
            switch (h)
            {
                case "UUID":
                    if (node.UUID != Guid.Empty)
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(node.UUIDAsText);
                    }
                    break;
                case "Name":
                    c = r.CreateCell(indent);
                    c.SetCellValue(node.Name);
                    break;
                case "Type":
                    c = r.CreateCell(indexDic[h]);
                    c.SetCellValue(type);
                    break;
                case "Label":
                    if (!node.LabelIsInherited)
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(node.Label);
                    }
                    break;
                case "Comment":
                    c = r.CreateCell(indexDic[h]);
                    c.SetCellValue(node.Comment);
                    break;

                case "Description":
                    c = r.CreateCell(indexDic[h]);
                    c.SetCellValue(node.Description);
                    break;
                case "Information":
                    c = r.CreateCell(indexDic[h]);
                    c.SetCellValue(node.Information?.HtmlString);
                    break;
                case "Start":
                    if (nod != null && (nod.Start != null && !nod.StartIsInherited))
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(NullableIntToInt(nod.Start));
                    }

                    break;
                case "End":
                    if (nod != null && (nod.End != null && !nod.EndIsInherited))
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(NullableIntToInt(nod.End));
                    }

                    break;
                case "Material":
                    if (!string.IsNullOrEmpty(node.Material))
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(node.Material);
                    }

                    break;
                case "Task":
                    if (!string.IsNullOrEmpty(node.Task))
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(node.Task);
                    }

                    break;
                case "Units":
                    if (!string.IsNullOrEmpty(node.Units))
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(node.Units);
                    }

                    break;
                case "MainDescription":
                    if (node is not LcGroup && node.FirstChild != null && !string.IsNullOrEmpty(node.FirstChild.Description))
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(node.FirstChild.Description);
                    }

                    break;
                case "Code":
                    if (!string.IsNullOrEmpty(node.Code))
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(node.Code);
                    }

                    break;
                case "SfBCode":
                    var sfb = node.Attributes?.GetAnyNodeByName("SfB")?.Code;
                    if (!string.IsNullOrEmpty(sfb))
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(sfb);
                    }
                    break;
                case "BIMTypeCode":
                    var bim = node.Attributes?.GetAnyNodeByName("BIMTypeCode")?.Code;
                    if (!string.IsNullOrEmpty(bim))
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(bim);
                    }
                    break;
                case "BBRCode":
                    var bbr = node.Attributes?.GetAnyNodeByName("BBR")?.Code;
                    if (!string.IsNullOrEmpty(bbr))
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(bbr);
                    }
                    break;
                case "BOSSINFCode":
                    var bossinf = node.Attributes?.GetAnyNodeByName("BOSSINF")?.Code;
                    if (!string.IsNullOrEmpty(bossinf))
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(bossinf);
                    }
                    break;
                // indexdevelopment
                case "IndexDevelopment":
                    if (!node.IndexdevelopmentIsInherited)
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(node.Indexdevelopment);
                    }

                    break;
                //Impact Development
                case "ImpactDevelopment":
                    if (!node.ImpactDevelopmentIsInherited)
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(node.ImpactDevelopment);
                    }

                    break;
                case "Amount":

                    if (nod != null)
                    {
                        WriteDecimalCellIfNeeded(r, nod.AmountIsInherited, NullableDecimalToDouble(nod.Amount), indexDic[h]);
                    }

                    break;
                case "Unitprice":
                    if (nod is not null)
                    {
                        //Prices can have basis allocations so we need to write both.
                        WriteDecimalCellsIfNeeded(r, nod.UnitpriceIsInherited, nod.Unitprice, indexDic[h], baseNod?.UnitpriceIsInherited, baseNod?.Unitprice, indexDic["BaseUnitprice"]);
                    }

                    break;
                case "Lifetime":
                    if (nod is not null)
                    {
                        WriteIntegerCellsIfNeeded(r, nod.LifetimeIsInherited, nod.Lifetime, indexDic[h], baseNod?.LifetimeIsInherited, baseNod?.Lifetime, indexDic["BaseLifetime"]);
                    }

                    break;

                case "MaintenanceStart":
                    if (maintainNode is not null && maintainNode.Start.HasValue && !maintainNode.StartIsInherited)
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(NullableIntToInt(maintainNode.Start));
                    }
                    break;
                case "MaintenanceEnd":
                    if (maintainNode is not null && maintainNode.End.HasValue && !maintainNode.EndIsInherited)
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(NullableIntToInt(maintainNode.End));
                    }
                    break;
                case "Maintenance":
                    if (maintainNode is not null)
                    {
                        WriteDecimalCellsIfNeeded(r, maintainNode.MaintenanceIsInherited, maintainNode.Maintenance, indexDic[h], baseMaintainNode?.MaintenanceIsInherited, baseMaintainNode?.Maintenance, indexDic["BaseMaintenance"]);
                        if (!string.IsNullOrEmpty(maintainNode.Label) && !maintainNode.LabelIsInherited)
                        {
                            c = r.CreateCell(indexDic["MaintenanceLabel"]);
                            c.SetCellValue(maintainNode.Label);
                        }
                    }
                    break;
                case "MaintenanceDescription":
                    if (maintainNode is not null && !string.IsNullOrEmpty(maintainNode.Description))
                    {
                        c = r.CreateCell(indexDic["MaintenanceDescription"]);
                        c.SetCellValue(maintainNode.Description);
                    }
                    break;
                case "MaintenanceInterval":
                    if (maintainNode is not null)
                    {
                        var maintenanceIdx = maintainNode is LcMaintain ? indexDic["BaseMaintenanceInterval"] : indexDic["MaintenanceInterval"];
                        WriteIntegerCellsIfNeeded(r, maintainNode.MaintenanceIntervalIsInherited, maintainNode.MaintenanceInterval, indexDic[h], baseMaintainNode?.MaintenanceIntervalIsInherited, baseMaintainNode?.MaintenanceInterval, maintenanceIdx);
                    }
                    break;
                case "MaintenanceCost":
                    if (maintainNode is not null && maintainNode.OccurrenceCost.HasValue && !maintainNode.OccurrenceCostIsInherited)
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(NullableDecimalToDouble(maintainNode.OccurrenceCost));
                    }
                    break;

                case "MaintenanceStart2":
                    if (maintainNode2 is not null && maintainNode2.Start.HasValue && !maintainNode2.StartIsInherited)
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(NullableIntToInt(maintainNode2.Start));
                    }
                    break;
                case "MaintenanceEnd2":
                    if (maintainNode2 is not null && maintainNode2.End.HasValue && !maintainNode2.EndIsInherited)
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(NullableIntToInt(maintainNode2.End));
                    }
                    break;
                case "Maintenance2":
                    if (maintainNode2 is not null)
                    {
                        WriteDecimalCellsIfNeeded(r, maintainNode2.MaintenanceIsInherited, maintainNode2.Maintenance, indexDic[h], baseMaintainNode2?.MaintenanceIsInherited, baseMaintainNode2?.Maintenance, indexDic["BaseMaintenance2"]);
                        if (!string.IsNullOrEmpty(maintainNode2.Label) && !maintainNode2.LabelIsInherited)
                        {
                            c = r.CreateCell(indexDic["MaintenanceLabel2"]);
                            c.SetCellValue(maintainNode2.Label);

                        }
                    }
                    break;
                case "MaintenanceDescription2":
                    if (maintainNode2 is not null && !string.IsNullOrEmpty(maintainNode2.Description))
                    {
                        c = r.CreateCell(indexDic["MaintenanceDescription2"]);
                        c.SetCellValue(maintainNode2.Description);
                    }
                    break;
                case "MaintenanceInterval2":
                    if (maintainNode2 is not null)
                    {
                        var maintenance2Idx = maintainNode2 is LcMaintain ? indexDic["BaseMaintenanceInterval2"] : indexDic["MaintenanceInterval2"];
                        WriteIntegerCellsIfNeeded(r, maintainNode2.MaintenanceIntervalIsInherited, maintainNode2.MaintenanceInterval, indexDic[h], baseMaintainNode2?.MaintenanceIntervalIsInherited, baseMaintainNode2?.MaintenanceInterval, maintenance2Idx);
                    }
                    break;
                case "MaintenanceCost2":
                    if (maintainNode2 is not null && maintainNode2.OccurrenceCost.HasValue && !maintainNode2.OccurrenceCostIsInherited)
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(NullableDecimalToDouble(maintainNode2.OccurrenceCost));
                    }
                    break;

                case "RestoreStart":
                    if (restoreNode is not null && restoreNode.Start.HasValue && !restoreNode.StartIsInherited)
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(NullableIntToInt(restoreNode.Start));
                    }
                    break;
                case "RestoreEnd":
                    if (restoreNode is not null && restoreNode.End.HasValue && !restoreNode.EndIsInherited)
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(NullableIntToInt(restoreNode.End));
                    }
                    break;
                case "Restore":
                    if (restoreNode is not null)
                    {
                        WriteDecimalCellsIfNeeded(r, restoreNode.RestoreIsInherited, restoreNode.Restore, indexDic[h], baseRestoreNode?.RestoreIsInherited, baseRestoreNode?.Restore, indexDic["BaseRestore"]);
                    }

                    break;
                case "RestoreDescription":
                    if (restoreNode is not null && !string.IsNullOrEmpty(restoreNode.Description))
                    {
                        c = r.CreateCell(indexDic["RestoreDescription"]);
                        c.SetCellValue(restoreNode.Description);
                    }
                    break;
                case "RestoreCost":
                    //Cost is never basis allocated,
                    if (restoreNode is not null && restoreNode.OccurrenceCost.HasValue && !restoreNode.OccurrenceCostIsInherited)
                    {
                        c = r.CreateCell(indexDic[h]);
                        c.SetCellValue(NullableDecimalToDouble(restoreNode.OccurrenceCost));
                    }
                    break;
                case "RestoreInterval":
                    if (restoreNode is not null)
                    {
                        var restoreIdx = restoreNode is LcRestore ? indexDic["BaseRestoreInterval"] : indexDic["RestoreInterval"];
                        WriteIntegerCellsIfNeeded(r, restoreNode.RestoreIntervalIsInherited, restoreNode.RestoreInterval, indexDic[h], baseRestoreNode?.RestoreIntervalIsInherited, baseRestoreNode?.RestoreInterval, restoreIdx);
                    }
                    break;
                case "Frequency":
                    if (nod is not null)
                    {
                        WriteDecimalCellsIfNeeded(r, nod.FrequencyIsInherited, nod.Frequency, indexDic[h], baseNod?.FrequencyIsInherited, baseNod?.Frequency, indexDic["BaseFrequency"]);
                    }
                    break;

                case "HasLca":
                    if (type == "root")
                    {
                        c = r.CreateCell(indexDic["HasLca"]);
                        if (node.Project != null && node.Project.HasLCA)
                        {
                            c.SetCellValue(node.Project.HasLCA);
                        }

                    }
                    break;

                //Modul A1-3
                case "A1_3_GWP":
                    if (modA1_3 is not null && baseA1_3Node is not null)
                    {
                        GwpNodesToCells(indexDic, r, baseA1_3Node, modA1_3);
                    }

                    break;
                //Modul B2
                case "B2_GWP":
                    if (modB2 is not null && baseB2Node is not null)
                    {
                        GwpNodesToCells(indexDic, r, baseB2Node, modB2);
                    }
                    break;
                case "B2_GWP2":
                    if (modB2_2 is not null && baseB2Node2 is not null)
                    {
                        GwpNodesToCells(indexDic, r, baseB2Node2, modB2_2, "2");
                    }
                    break;
                //Modul B4
                case "B4_GWP":
                    if (modB4 is not null && baseB4Node is not null)
                    {
                        GwpNodesToCells(indexDic, r, baseB4Node, modB4);
                    }

                    break;
                //Modul B6
                case "B6_GWP":
                    if (modB6 is not null && baseB6Node is not null)
                    {
                        GwpNodesToCells(indexDic, r, baseB6Node, modB6);
                    }

                    break;
                //Modul B7
                case "B7_GWP":
                    if (modB7 is not null && baseB7Node is not null)
                    {
                        GwpNodesToCells(indexDic, r, baseB7Node, modB7);
                    }
                    break;
                //Modul C1
                case "C1_GWP":
                    if (modC1 is not null && baseC1Node is not null)
                    {
                        GwpNodesToCells(indexDic, r, baseC1Node, modC1);
                    }

                    break;
                //Modul C2
                case "C2_GWP":
                    if (modC2 is not null && baseC2Node is not null)
                    {
                        GwpNodesToCells(indexDic, r, baseC2Node, modC2);
                    }

                    break;
                //Modul C3
                case "C3_GWP":
                    if (modC3 is not null && baseC3Node is not null)
                    {
                        GwpNodesToCells(indexDic, r, baseC3Node, modC3);
                    }

                    break;
                //Modul C4
                case "C4_GWP":
                    if (modC4 is not null && baseC4Node is not null)
                    {
                        GwpNodesToCells(indexDic, r, baseC4Node, modC4);
                    }

                    break;
                //Modul D
                case "D_GWP":
                    if (modD is not null && baseDNode is not null)
                    {
                        GwpNodesToCells(indexDic, r, baseDNode, modD);
                    }

                    break;
            }
        }
    }
    //We use this a lot private
    private void GwpNodesToCells(Dictionary<string, int> indexDic, IRow r, LcNode baseNode, LcNode node, string suffix = "")
    {

        var key = $"{node.Code}_GWP{suffix}";
        var keyUnits = $"{node.Code}_Units{suffix}";
        var keyDes = $"{node.Code}_Description{suffix}";
        var keyRef = $"Base{node.Code}_GWP{suffix}";
        var keyRef2 = $"Base{node.Code}_RefUUID{suffix}";
        WriteDecimalCellsIfNeeded(r, node.GWPIsInherited, node.GWP, indexDic[key],
            baseNode?.GWPIsInherited, baseNode?.GWP, indexDic[keyRef]);

        string units = baseNode?.Units ?? node?.Units;
        if (!string.IsNullOrEmpty(baseNode.RefUUID))
            r.CreateCell(indexDic[keyRef2]).SetCellValue(baseNode.RefUUID);

        if (!string.IsNullOrEmpty(units))
            r.CreateCell(indexDic[keyUnits]).SetCellValue(units);

        if (!string.IsNullOrEmpty(node.Description))
            r.CreateCell(indexDic[keyDes]).SetCellValue(node.Description);
    }

    private void WriteIntegerCellsIfNeeded(IRow r, bool mainPropertyIsInherited, int? mainVal, int mainCellIndex, bool? basePropertyIsInherited, int? baseVal, int baseCellIndex)
    {
        //have a base
        if (basePropertyIsInherited.HasValue)
        {
            WriteDecimalCellIfNeeded(r, basePropertyIsInherited, NullableIntToInt(baseVal), baseCellIndex);
            WriteDecimalCellIfNeeded(r, mainPropertyIsInherited, NullableIntToInt(mainVal), mainCellIndex);
        }
        else
        {
            //only bse value
            WriteDecimalCellIfNeeded(r, mainPropertyIsInherited, NullableDecimalToDouble(mainVal), baseCellIndex);
            //nothingelse written.
        }
    }
    private void WriteDecimalCellsIfNeeded(IRow r, bool mainPropertyIsInherited, decimal? mainVal, int mainCellIndex, bool? basePropertyIsInherited, decimal? baseVal, int baseCellIndex)
    {
        if (basePropertyIsInherited.HasValue)
        {
            WriteDecimalCellIfNeeded(r, basePropertyIsInherited, NullableDecimalToDouble(baseVal), baseCellIndex);
            WriteDecimalCellIfNeeded(r, mainPropertyIsInherited, NullableDecimalToDouble(mainVal), mainCellIndex);
        }
        else
        {
            WriteDecimalCellIfNeeded(r, mainPropertyIsInherited, NullableDecimalToDouble(mainVal), baseCellIndex);
        }
    }

    private void WriteIntegerCellIfNeeded(IRow r, bool? isInherited, int value, int cellindex)
    {
        //we dont write empty values
        if (!isInherited.HasValue)
            return;

        if (isInherited.Value)
            return;

        r.CreateCell(cellindex).SetCellValue(value);
    }
    private void WriteDecimalCellIfNeeded(IRow r, bool? isInherited, double value, int cellindex)
    {
        //we dont write empty values
        if (!isInherited.HasValue)
            return;

        if (isInherited.Value)
            return;

        r.CreateCell(cellindex).SetCellValue(value);


    }
    static int NullableIntToInt(int? dv) => Convert.ToInt32(dv, CultureInfo.CurrentCulture);
    static double NullableDecimalToDouble(decimal? dv) => Convert.ToDouble(dv, CultureInfo.CurrentCulture);

    /// <summary>
    /// Gets the sheet with name as in the <see cref="LcNode"/>s
    /// name property or with the name of its type if no name exists.
    /// Inside the sheet the first indented column holds the nodes name
    /// The following headers is the ones present in the list<string> sheetheaders.
    /// </summary>
    /// <param name="workbook">The Excel workbook to serch the sheet in</param>
    /// <param name="node">The node to use.</param>
    /// <param name="rowindent">Its indentation</param>
    /// <param name="sheetheaders">The list of headers to use.</param>
    /// <returns></returns>
    (ISheet sheet, Dictionary<string, int> indexDic) GetOrCreateSheet(IWorkbook workbook, LcNode node, int rowindent, List<string> sheetheaders)
    {
        Dictionary<string, int> dic = null;
        var name = MakeExcelName(node);
        if (workbook.GetSheet(name) is null)
        {
            //here we need to create adn add the newheaders
            workbook.CreateSheet(name);
            var sh = workbook.GetSheet(name);
            if (workbook.GetSheet(name) is not null)
            {
                dic = AddLcColumnHeaders(sh, rowindent, sheetheaders);
            }
        }
        return (workbook.GetSheet(name), dic);
    }
    /// <summary>
    /// Adds the columns headers to a sheet.
    /// </summary>
    /// <param name="sheet">the sheet</param>
    /// <param name="rowindent">the rowindent</param>
    /// <param name="sheetheaders">the columnheaers</param>
    /// <returns></returns>
    public static Dictionary<string, int> AddLcColumnHeaders(ISheet sheet, int rowindent, List<string> sheetheaders)
    {
        //columnheader dictionary
        var dic = new Dictionary<string, int>();
        //name in first column
        var row = sheet.CreateRow(0);
        var c = row.CreateCell(0);
        c.SetCellValue("Name");
        //UUID Always
        c = row.CreateCell(0);
        c.SetCellValue("UUID");
        dic.Add("UUID", 0);
        //the other nodes in columns with the same name
        rowindent++;
        for (var i = 1; i < rowindent; i++)
        {
            c = row.CreateCell(i);
            c.SetCellValue("Name");
        }
        //start next column after the indented column headers = rowindent
        var ix = rowindent;
        //add name headers
        foreach (var str in sheetheaders)
        {
            if (str == "UUID") continue;
            c = row.CreateCell(ix);
            dic.Add(str, ix);
            c.SetCellValue(str);
            sheet.AutoSizeColumn(ix);
            ix++;
        }
        return dic;
    }
    /// <summary>
    /// Make a suitable Excel Sheet Name in closed loop out of a <see cref="LcNode"/>
    /// </summary>
    /// <param name="node">The node</param>
    /// <returns>A new suitable excelsheetname.</returns>
    static string MakeExcelName(LcNode node)
    {
        return string.IsNullOrEmpty(node.Name) ? node.Type?.Humanize() : node.Name.Dehumanize().Truncate(31);
    }
    /// <summary>
    /// Since we export to excel we simply find a premade template with defaults
    /// and copy the file over to and append it to our newly created workbook.
    ///
    /// This presumes the template is a simple list of strings in first column
    /// in a single sheet.
    /// </summary>
    /// <param name="workbook">The recipient of the info</param>
    public static void AddInfoSheet(IWorkbook workbook)
    {
        var _assembly = Assembly.GetExecutingAssembly();
        var url = ResourceUtils.GetResourcePath("LCCbygSpredsheetInfo.xlsx");
        using (Stream input = _assembly.GetManifestResourceStream(url))
        {
            //From the giver
            var originalworkbook = new XSSFWorkbook(input, false);
            for (var i = 0; i < originalworkbook.NumberOfSheets; i++)
            {
                originalworkbook.GetSheetAt(i).CopyTo(workbook, originalworkbook.GetSheetName(i), true, true);
            }
        }

    }
    /// <summary>
    /// Add a table tree sheet to the workbook
    /// </summary>
    /// <param name="workbook">the workbook</param>
    /// <param name="sheetheaders">The headers to use.</param>
    /// <returns>The sheet and its columnheader indexes as Dictionary</returns>
    public static (ISheet, Dictionary<string, int> indexDic) AddWorkbookSheet(IWorkbook workbook, List<string> sheetheaders)
    {
        //Workbook
        workbook.CreateSheet("Root");
        var sheet = workbook.GetSheet("Root");
        //Columnheaders with root at Indent 0
        var dic = AddLcColumnHeaders(sheet, 0, sheetheaders);
        return (sheet, dic);
    }
}
#nullable restore
