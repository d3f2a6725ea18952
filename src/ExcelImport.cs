/*
 * Reads an Excel workbook, given as bytes or as a file path, into plain nested lists: one
 * SheetModel per worksheet, one RowModel per row and one ColumnModel per cell. Both Import
 * overloads open an EPPlus ExcelPackage, pass every worksheet in workbook order to ReadExcel
 * starting at row 1, and collect the results. They differ only in how the package is opened.
 * ReadExcel walks the sheet's used range, optionally taking the first row as column names, and
 * keeps each cell's raw value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using OfficeOpenXml;

namespace IxdeFen
{
    public class ExcelImport
    {
        /// <summary>
        /// Importa uma array de bytes do excel para um model
        /// </summary>
        /// <param name="file"></param>
        /// <param name="hasHeader"></param>
        /// <returns></returns>
        public List<SheetModel> Import(byte[] file, bool hasHeader = true)
        {
            var ret = new List<SheetModel>();
            try
            {
                // The stream is opened non-writable over the caller's array, so the package cannot
                // write back into those bytes.
                using (MemoryStream stream = new MemoryStream(file, false))
                {
                    using (ExcelPackage p = new ExcelPackage(stream))
                    {
                        foreach (var ws in p.Workbook.Worksheets)
                        {
                            var readExcel = ReadExcel(ws, hasHeader, 1);
                            ret.Add(readExcel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }

        public List<SheetModel> Import(string path, bool hasHeader = true)
        {
            var ret = new List<SheetModel>();
            try
            {
                using (ExcelPackage p = new ExcelPackage(new FileInfo(path)))
                {
                    foreach (var ws in p.Workbook.Worksheets)
                    {
                        var readExcel = ReadExcel(ws, hasHeader, 1);
                        ret.Add(readExcel);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// When the sheet has no used range (Dimension is null), the model comes back with only
        /// SheetName set and Rows left null.
        /// </summary>
        private SheetModel ReadExcel(ExcelWorksheet ws, bool hasHeader = true, int startRow = 1)
        {
            var ret = new SheetModel();
            ret.SheetName = ws.Name;
            if (ws.Dimension != null)
            {
                // The end of the used range is counted from column 1 and row 1, and the loops
                // below start at 1, so leading empty columns and rows are still read as empty
                // cells.
                var totalColumns = ws.Dimension.End.Column;  //get Total Columns
                var totalRows = ws.Dimension.End.Row;     //get Total Rows

                List<string> header = null;
                ret.Rows = new List<RowModel>();
                if (hasHeader)
                {
                    // significa que a primeira linha é o header também
                    header = new List<string>();
                    // através do loop de colunas, lê o header;
                    var rr = ws.Cells[startRow, 1, startRow, totalColumns];
                    for (var c = 1; c <= totalColumns; c++)
                    {
                        // Header names use Text, the cell's displayed text, while the data cells
                        // below keep Value, the raw object.
                        header.Add(rr[startRow, c].Text);
                    }
                    // Data starts one row below the header; with hasHeader false, row 1 is read as
                    // data too.
                    startRow++;
                }
                // e iniciar as linhas a partir daquela linha em diante
                for (var r = startRow; r <= totalRows; r++)
                {
                    var rowCells = ws.Cells[r, 1, r, totalColumns];
                    var row = new RowModel();
                    row.Columns = new List<ColumnModel>();
                    for (var c = 1; c <= totalColumns; c++)
                    {
                        var col = rowCells[r, c];
                        var column = new ColumnModel();
                        column.Value = col.Value;
                        // With a header, column c takes the c-th header text, so a blank header
                        // cell gives an empty name and repeated header texts give repeated names.
                        // Without a header, names are the 1-based column numbers, e.g. "1", "2",
                        // "3".
                        column.Name = (header != null ? header[c - 1] : c.ToString());
                        row.Columns.Add(column);
                    }
                    ret.Rows.Add(row);

                }
            }
            return ret;
        }

        #region classes

        public class SheetModel
        {
            public string SheetName { get; set; }
            public List<RowModel> Rows { get; set; }
        }
        public class RowModel
        {
            public List<ColumnModel> Columns { get; set; }
        }
        public class ColumnModel
        {
            public string Name { get; set; }
            public object Value { get; set; }
        }
        #endregion
    }
}
