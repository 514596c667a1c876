using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Data;
using System.IO;

namespace BMSBatteryDAL
{
    /// <summary>
    /// DataTable 与 Excel（.xls / .xlsx）互转
    /// </summary>
    public static class NPOIExcel
    {
        /// <summary>写 Excel：首行列名，其后每行为文本单元格</summary>
        public static bool DataTableToExcel(DataTable table, string path)
        {
            try
            {
                IWorkbook workbook = string.Equals(Path.GetExtension(path), ".xlsx", StringComparison.OrdinalIgnoreCase)
                    ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
                ISheet sheet = workbook.CreateSheet("Sheet1");
                IRow head = sheet.CreateRow(0);
                for (int j = 0; j < table.Columns.Count; j++)
                {
                    head.CreateCell(j).SetCellValue(table.Columns[j].ColumnName);
                }
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    IRow row = sheet.CreateRow(i + 1);
                    for (int j = 0; j < table.Columns.Count; j++)
                    {
                        row.CreateCell(j).SetCellValue(Convert.ToString(table.Rows[i][j]));
                    }
                }
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fs);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>读第一个工作表；打不开或没有行时返回 null</summary>
        public static DataTable ExcelToDataTable(string path, bool isFirstRowColumn)
        {
            try
            {
                IWorkbook workbook;
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    workbook = WorkbookFactory.Create(fs);
                }
                ISheet sheet = workbook.GetSheetAt(0);
                if (sheet == null || sheet.PhysicalNumberOfRows == 0) return null;
                int columns = 0;
                for (int i = sheet.FirstRowNum; i <= sheet.LastRowNum; i++)
                {
                    IRow r = sheet.GetRow(i);
                    if (r != null) columns = Math.Max(columns, r.LastCellNum);
                }
                DataTable table = new DataTable();
                int first = sheet.FirstRowNum;
                IRow headRow = isFirstRowColumn ? sheet.GetRow(first) : null;
                for (int j = 0; j < columns; j++)
                {
                    ICell cell = headRow == null ? null : headRow.GetCell(j);
                    string name = cell == null ? "" : Convert.ToString(CellValue(cell));
                    if (name.Length == 0 || table.Columns.Contains(name)) name = "Column" + (j + 1);
                    table.Columns.Add(name);
                }
                for (int i = isFirstRowColumn ? first + 1 : first; i <= sheet.LastRowNum; i++)
                {
                    IRow r = sheet.GetRow(i);
                    if (r == null) continue;
                    DataRow dr = table.NewRow();
                    for (int j = 0; j < columns; j++)
                    {
                        ICell cell = r.GetCell(j);
                        object value = cell == null ? null : CellValue(cell);
                        if (value != null) dr[j] = Convert.ToString(value);
                    }
                    table.Rows.Add(dr);
                }
                return table;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>单元格的文本或数值（公式取缓存结果）</summary>
        private static object CellValue(ICell cell)
        {
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric:
                    return DateUtil.IsCellDateFormatted(cell) ? (object)cell.DateCellValue : cell.NumericCellValue;
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                default:
                    return null;
            }
        }
    }
}
