// A stand-in for Microsoft Excel's interop (Microsoft.Office.Interop.Excel), for this project:
// Excel itself is not rebuilt. It has only the members the scanner calls, and reads the cell
// values of .xlsm-family files with NPOI's XSSF into UsedRange.Value2. Other formats (.xlt,
// .xlsb, .xla ...) throw, so the file is skipped.
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Open(string Filename)
        {
            Workbook book = new Workbook();
            using (FileStream stream = File.OpenRead(Filename))
            {
                XSSFWorkbook xssf = new XSSFWorkbook(stream);
                for (int i = 0; i < xssf.NumberOfSheets; i++)
                {
                    book.Worksheets.Add(new Worksheet { UsedRange = new Range { Value2 = Values(xssf.GetSheetAt(i)) } });
                }
            }
            return book;
        }

        // 使用中のセル範囲の値（数値は double、文字列は string、空白は null）
        private static object Values(ISheet sheet)
        {
            if (sheet.PhysicalNumberOfRows == 0)
            {
                return null;
            }
            int cols = 0;
            for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row != null && row.LastCellNum > cols)
                {
                    cols = row.LastCellNum;
                }
            }
            // This array is 0-based and starts at column A. Excel's Value2 array is 1-based,
            // starts at the used range's first cell, and a single cell gives a bare value.
            object[,] values = new object[sheet.LastRowNum - sheet.FirstRowNum + 1, cols];
            for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null)
                {
                    continue;
                }
                foreach (ICell cell in row.Cells)
                {
                    switch (cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType)
                    {
                        case CellType.Numeric:
                            values[r - sheet.FirstRowNum, cell.ColumnIndex] = cell.NumericCellValue;
                            break;
                        case CellType.Boolean:
                            values[r - sheet.FirstRowNum, cell.ColumnIndex] = cell.BooleanCellValue;
                            break;
                        case CellType.String:
                            values[r - sheet.FirstRowNum, cell.ColumnIndex] = cell.StringCellValue;
                            break;
                    }
                }
            }
            return values;
        }
    }

    public class Workbook
    {
        public List<Worksheet> Worksheets { get; } = new List<Worksheet>();

        public void Close()
        {
        }
    }

    public class Worksheet
    {
        public Range UsedRange { get; set; }
    }

    public class Range
    {
        public object Value2 { get; set; }
    }
}
