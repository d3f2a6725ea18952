/*
 * Builds an xlsx workbook in memory with EPPlus from a list of objects and returns it as a
 * MemoryStream. ToExcel fills the sheet from the top down: an optional two-row parameter block
 * (names above values), a styled header row, one row per item, and a totals row when any column
 * model has a TotalType. The variable linhaAtual carries the next free row through these steps,
 * and limiteLinhaTotal marks where total formulas start. Column layout comes from ColumnsModel
 * when one is given, otherwise from the first item's public properties. Cell values are converted
 * by the column's CellFormatType, or, without models, by matching each value's runtime type
 * against the type lists.
 */
using OfficeOpenXml;
using System.Collections.Generic;
using OfficeOpenXml.Style;
using System;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace IxdeFen
{
    public class ExcelExport
    {
        /// <summary>
        /// A name and value pair written into rows 1 and 2 above the table. Inside ExcelExport this
        /// nested name hides System.Reflection.ParameterInfo.
        /// </summary>
        public class ParameterInfo
        {
            public string Name { get; set; }
            public string Value { get; set; }

            public ParameterInfo(string name, string value)
            {
                Name = name;
                Value = value;
            }
        }
        /// <summary>
        /// Describes one output column. PropertyName must equal a public property name exactly,
        /// since the match is a case-sensitive ==. TotalValue is read only for ValorFixo totals,
        /// and TipoEnum only for Enum format columns.
        /// </summary>
        public class ColumnModel
        {
            public string HeaderText { get; set; }
            public CellFormatType FormatType { get; set; }
            public string PropertyName { get; set; }
            public int Width { get; set; }
            public TotalColumnType? TotalType { get; set; }
            public object TotalValue { get; set; }
            public Type TipoEnum { get; set; }

            public ColumnModel(string headerText, string propertyName, CellFormatType formatType, int width, TotalColumnType? totalType = null, object totalValue = null, Type TipoEnum = null)
            {
                HeaderText = headerText;
                PropertyName = propertyName;
                FormatType = formatType;
                Width = width;
                TotalType = totalType;
                TotalValue = totalValue;
                this.TipoEnum = TipoEnum;
            }
        }
        /// <summary>
        /// Inteiro, Decimal, Monetario, Data and DataHora each set a column number format in the
        /// header loop. Texto and Enum set none, and their cells keep the default format.
        /// </summary>
        public enum CellFormatType
        {
            Inteiro = 1,
            Decimal = 2,
            Data = 3,
            DataHora = 4,
            Monetario = 5,
            Texto = 6,
            Enum = 7
        }
        /// <summary>
        /// SUM, COUNT and AVG become worksheet formulas over the column; ValorFixo writes the
        /// column's TotalValue as a plain value.
        /// </summary>
        public enum TotalColumnType
        {
            ValorFixo = 1,
            SUM = 2,
            COUNT = 3,
            AVG = 4
        }
        #region Parametros
        /// <summary>
        /// Used only when no ColumnsModel is given. Each cell value's runtime type is checked
        /// against these three lists in turn, and a type found in none of them, such as bool, is
        /// written as its ToString text.
        /// </summary>
        private List<Type> _integerTypes = new List<Type>()
        {
            typeof(int), typeof(int?),
            typeof(short), typeof(short?),
            typeof(long), typeof(long?),
            typeof(byte), typeof(byte?)
        };
        private List<Type> _decimalTypes = new List<Type>()
        {
            typeof(decimal), typeof(decimal?),
            typeof(float), typeof(float?),
            typeof(double), typeof(double?)
        };
        private List<Type> _dateTypes = new List<Type>()
        {
            typeof(DateTime), typeof(DateTime?)
        };
        #endregion
        public MemoryStream ToExcel<T>(string SheetName, List<T> SourceList, List<ColumnModel> ColumnsModel = null, List<ParameterInfo> ParametersInfo = null, List<ParameterInfo> RodapeInfo = null)
        {
            bool mostraTotalizador = false;
            // First row of the range the total formulas cover. It is 1 without parameters and 3
            // with them, which in both cases is the header row; the header text is ignored by SUM,
            // COUNT and AVERAGE.
            int limiteLinhaTotal = 1;
            int linhaAtual = 1;
            // Disposing the package at the end of the using does not touch the MemoryStream, which
            // is returned open for the caller to read and dispose.
            using (var package = new ExcelPackage())
            {
                var worksheet = package.Workbook.Worksheets.Add(SheetName);
                MemoryStream stream = new MemoryStream();

                try
                {
                    #region Obter Propriedades
                    PropertyInfo[] propriedades = null;
                    // Properties come from the first item's runtime type. Every later item is read
                    // through these same PropertyInfo objects, so all items must be of that type
                    // or derive from it.
                    if (SourceList != null && SourceList.Count > 0)
                    {
                        var item = SourceList[0];
                        propriedades = item.GetType().GetProperties();
                    }
                    #endregion

                    #region Parameters
                    if (ParametersInfo != null && ParametersInfo.Count > 0)
                    {
                        // EPPlus styles apply to SelectedRange, so each Select has to come right
                        // before the styling meant for it; otherwise the styles land on the
                        // previously selected range.
                        worksheet.Select(new ExcelAddress(1, 1, 1, ParametersInfo.Count));
                        worksheet.SelectedRange.Style.Font.Bold = true;
                        worksheet.SelectedRange.Style.Font.Size = 9.75f;

                        worksheet.Select(new ExcelAddress(2, 1, 2, ParametersInfo.Count));
                        worksheet.SelectedRange.Style.Font.Size = 9.75f;
                        worksheet.SelectedRange.Style.Font.Color.SetColor(Color.FromArgb(50, 50, 50));

                        for (int i = 0; i < ParametersInfo.Count; i++)
                        {
                            var param = ParametersInfo[i];
                            worksheet.Cells[1, i + 1].Value = param.Name;
                            worksheet.Cells[2, i + 1].Value = param.Value;
                        }

                        // The parameter block takes rows 1 and 2, so the header moves to row 3.
                        linhaAtual++;
                        linhaAtual++;
                        limiteLinhaTotal = linhaAtual;
                    }
                    #endregion
                    #region Colunas
                    // A header row is written when there are column models or at least one item to
                    // read properties from. An empty list with no models produces only the
                    // parameter block.
                    if (ColumnsModel != null && ColumnsModel.Count > 0 || (propriedades != null && propriedades.Count() != 0))
                    {
                        // Column models take precedence; the property count is used only when no
                        // models are given.
                        int totalColunas = (ColumnsModel != null && ColumnsModel.Count > 0) ? ColumnsModel.Count : propriedades.Length;
                        worksheet.Select(new ExcelAddress(linhaAtual, 1, linhaAtual, totalColunas));
                        worksheet.Row(linhaAtual).Height = 20;
                        worksheet.SelectedRange.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                        worksheet.SelectedRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        worksheet.SelectedRange.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(235, 98, 30));
                        worksheet.SelectedRange.Style.Font.Color.SetColor(Color.White);
                        worksheet.SelectedRange.Style.Font.Bold = true;
                        worksheet.SelectedRange.Style.Border.Top.Style = ExcelBorderStyle.Medium;
                        worksheet.SelectedRange.Style.Border.Bottom.Style = ExcelBorderStyle.Medium;

                        if (ColumnsModel != null && ColumnsModel.Count > 0)
                        {
                            for (int i = 0; i < ColumnsModel.Count; i++)
                            {
                                var column = ColumnsModel[i];
                                var columnTotal = column.TotalType;
                                if (columnTotal != null)
                                    mostraTotalizador = true;
                                worksheet.Cells[linhaAtual, i + 1].Value = column.HeaderText;
                                worksheet.Column(i + 1).Width = column.Width;
                                if (column.FormatType == CellFormatType.Inteiro)
                                {
                                    // An Excel "#" format shows nothing for zero. For example, 0
                                    // appears as an empty cell and 1234 as 1234.
                                    worksheet.Column(i + 1).Style.Numberformat.Format = "#";
                                }
                                else if(column.FormatType == CellFormatType.Decimal )
                                {
                                    worksheet.Column(i + 1).Style.Numberformat.Format = "#,##0.00";
                                }
                                else if(column.FormatType == CellFormatType.Monetario)
                                {
                                    // The currency prefix is fixed text in the format, so it does
                                    // not follow the workbook's culture.
                                    worksheet.Column(i + 1).Style.Numberformat.Format = "R$ #,##0.00";
                                }
                                else if(column.FormatType == CellFormatType.Data)
                                {
                                    worksheet.Column(i + 1).Style.Numberformat.Format = "dd/MM/yyyy";
                                }
                                else if(column.FormatType == CellFormatType.DataHora)
                                {
                                    worksheet.Column(i + 1).Style.Numberformat.Format = "dd/MM/yyyy hh:mm:ss";
                                }

                            }
                        }
                        else
                        {
                            for (int i = 0; i < propriedades.Length; i++)
                            {
                                worksheet.Cells[linhaAtual, i + 1].Value = propriedades[i].Name;
                                // Without models, every property column gets the same fixed width
                                // of 256.
                                worksheet.Column(i + 1).Width = 16 * 16;
                            }
                        }
                        linhaAtual++;
                    }
                    #endregion
                    #region Conteudo
                    if (SourceList != null && SourceList.Count > 0)
                    {
                        // Freezes the rows above the first data row, so the header, and the
                        // parameters if present, stay in view while scrolling.
                        worksheet.View.FreezePanes(linhaAtual, 1);
                        for (int i = 0; i < SourceList.Count; i++)
                        {
                            var val = SourceList[i];
                            if (ColumnsModel != null && ColumnsModel.Count > 0)
                            {
                                for (int j = 0; j < ColumnsModel.Count; j++)
                                {
                                    var column = ColumnsModel[j];
                                    // Each cell looks up its property by name. A model whose
                                    // PropertyName matches no property leaves its column blank,
                                    // and a null property value leaves its cell blank too.
                                    var value = propriedades.Where(u => u.Name == column.PropertyName).FirstOrDefault();
                                    if (value != null)
                                    {
                                        var val2 = value.GetValue(val, null);
                                        if (val2 != null)
                                        {
                                            if (column.FormatType == CellFormatType.Inteiro)
                                            {
                                                // Convert.ToInt64 rounds fractional input to the
                                                // nearest even number, so 2.5 becomes 2 and 3.5
                                                // becomes 4. It throws on text that is not numeric.
                                                worksheet.Cells[linhaAtual, j + 1].Value = Convert.ToInt64(val2);
                                            }
                                            else if (column.FormatType == CellFormatType.Decimal)
                                            {
                                                worksheet.Cells[linhaAtual, j + 1].Value = Convert.ToDouble(val2);
                                            }
                                            else if (column.FormatType == CellFormatType.Monetario)
                                            {
                                                worksheet.Cells[linhaAtual, j + 1].Value = Convert.ToDouble(val2);
                                            }
                                            else if (column.FormatType == CellFormatType.Data)
                                            {
                                                worksheet.Cells[linhaAtual, j + 1].Value = Convert.ToDateTime(val2);
                                            }
                                            else if (column.FormatType == CellFormatType.DataHora)
                                            {
                                                worksheet.Cells[linhaAtual, j + 1].Value = Convert.ToDateTime(val2);
                                            }
                                            else if (column.FormatType == CellFormatType.Enum)
                                            {
                                                // The raw value is parsed by its text into a member
                                                // of TipoEnum, so either the member name or its
                                                // number works. TipoEnum must be set for Enum
                                                // columns, because Enum.Parse throws when the type
                                                // is null.
                                                worksheet.Cells[linhaAtual, j + 1].Value = Enum.Parse(column.TipoEnum, val2.ToString());
                                            }
                                            else
                                            {
                                                worksheet.Cells[linhaAtual, j + 1].Value = val2.ToString();
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without models, the conversion is chosen from each value's own
                                // runtime type, checked against the type lists in order: integer,
                                // then decimal, then date.
                                for (int j = 0; j < propriedades.Length; j++)
                                {
                                    var value = propriedades[j].GetValue(val, null);
                                    if (value != null)
                                    {
                                        var tipo = value.GetType();
                                        if (_integerTypes.Contains(tipo))
                                        {
                                            worksheet.Cells[linhaAtual, j + 1].Value = Convert.ToInt64(value);
                                        }
                                        else if (_decimalTypes.Contains(tipo))
                                        {
                                            worksheet.Cells[linhaAtual, j + 1].Value = Convert.ToDouble(value);
                                        }
                                        else if (_dateTypes.Contains(tipo))
                                        {
                                            worksheet.Cells[linhaAtual, j + 1].Value = Convert.ToDateTime(value);
                                        }
                                        else
                                        {
                                            worksheet.Cells[linhaAtual, j + 1].Value = value.ToString();
                                        }
                                    }
                                }
                            }
                            linhaAtual++;
                        }
                    }
                    #endregion
                    #region Rodapé
                    // mostraTotalizador is set only while looping over ColumnsModel, so
                    // ColumnsModel is non-null whenever this block runs.
                    if (mostraTotalizador)
                    {
                        worksheet.Select(new ExcelAddress(linhaAtual, 1, linhaAtual, ColumnsModel.Count));
                        worksheet.Row(linhaAtual).Height = 20;
                        worksheet.SelectedRange.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                        worksheet.SelectedRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        worksheet.SelectedRange.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(230, 230, 230));
                        worksheet.SelectedRange.Style.Font.Color.SetColor(Color.Black);
                        worksheet.SelectedRange.Style.Font.Bold = true;
                        worksheet.SelectedRange.Style.Border.Top.Style = ExcelBorderStyle.Medium;

                        for (int i = 0; i < ColumnsModel.Count; i++)
                        {
                            var column = ColumnsModel[i];
                            var columnTotal = column.TotalType;
                            if (columnTotal != null)
                            {
                                if (columnTotal == TotalColumnType.SUM)
                                {
                                    // The formula uses R1C1 notation over one column. For example,
                                    // with parameters and five items, the header is row 3, the
                                    // data is rows 4 to 8, and the totals row is 9. The first
                                    // column then gets =SUM(R3C1:R8C1), and the header text in row
                                    // 3 is ignored by the sum.
                                    worksheet.Cells[linhaAtual, i + 1].FormulaR1C1 = string.Format("=SUM(R{0}C{1}:R{2}C{3})", limiteLinhaTotal, i + 1, linhaAtual - 1, i + 1);
                                }
                                else if (columnTotal == TotalColumnType.COUNT)
                                {
                                    worksheet.Cells[linhaAtual, i + 1].FormulaR1C1 = string.Format("=COUNT(R{0}C{1}:R{2}C{3})", limiteLinhaTotal, i + 1, linhaAtual - 1, i + 1);
                                }
                                else if (columnTotal == TotalColumnType.AVG)
                                {
                                    worksheet.Cells[linhaAtual, i + 1].FormulaR1C1 = string.Format("=AVERAGE(R{0}C{1}:R{2}C{3})", limiteLinhaTotal, i + 1, linhaAtual - 1, i + 1);
                                }
                                else if (columnTotal == TotalColumnType.ValorFixo)
                                {
                                    // TotalValue must be non-null here, because its type is read
                                    // right away. Integer totals are written as double, unlike the
                                    // Int64 used in data rows.
                                    var value = column.TotalValue;
                                    var tipo = value.GetType();
                                    if (_integerTypes.Contains(tipo))
                                    {
                                        worksheet.Cells[linhaAtual, i + 1].Value = Convert.ToDouble(value);
                                    }
                                    else if (_decimalTypes.Contains(tipo))
                                    {
                                        worksheet.Cells[linhaAtual, i + 1].Value = Convert.ToDouble(value);
                                    }
                                    else if (_dateTypes.Contains(tipo))
                                    {
                                        worksheet.Cells[linhaAtual, i + 1].Value = Convert.ToDateTime(value);
                                    }
                                    else
                                    {
                                        worksheet.Cells[linhaAtual, i + 1].Value = value.ToString();
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                    // Save
                    package.SaveAs(stream);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                // The stream is returned only when the save succeeds, since any exception is
                // rethrown before this point.
                return stream;
            }
        }
    }
}
