// Stand-in for the client's utility namespaces COM.Util (Excel export, handed on to ClosedXML)
// and COM.Utils (string helpers).
using System.Collections.Generic;
using System.Data;
using ClosedXML.Excel;

namespace COM.Util
{
    public static class ExcelHelper
    {
        /// <summary>Rows under the given headers, as a table named sheetName.</summary>
        public static DataTable ConvertToDataTable(List<List<string>> rows, string sheetName, List<string> headers)
        {
            DataTable table = new DataTable(sheetName);
            foreach (string header in headers)
            {
                table.Columns.Add(header, typeof(string));
            }
            foreach (List<string> row in rows)
            {
                table.Rows.Add(row.ToArray());
            }
            return table;
        }

        /// <summary>Writes the table to an .xlsx file; "" on success, else the error text.</summary>
        public static string ExportToExcel(DataTable table, string filePath, int headerRows)
        {
            try
            {
                using (XLWorkbook workbook = new XLWorkbook())
                {
                    workbook.Worksheets.Add(table, string.IsNullOrEmpty(table.TableName) ? "Sheet1" : table.TableName);
                    workbook.SaveAs(filePath);
                }
                return string.Empty;
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }
    }
}

namespace COM.Utils
{
    public static class StringUtils
    {
        /// <summary>The text before and after the first separator ("CCER.FOR" gives "CCER", "FOR").</summary>
        public static string[] SplitFromFirstChar(string text, char separator)
        {
            return text.Split(new[] { separator }, 2);
        }
    }
}
