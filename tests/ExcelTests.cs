/*
 * Round-trips workbooks through ExcelExport.ToExcel and ExcelImport.Import, checking the imported
 * rows, names and values, and reads the total-row formulas with EPPlus. The tests cover column
 * models with formats, totals and parameters, then import from a path, header naming over sparse
 * cells, and an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using Xunit;
using Coluna = IxdeFen.ExcelExport.ColumnModel;
using Formato = IxdeFen.ExcelExport.CellFormatType;
using Total = IxdeFen.ExcelExport.TotalColumnType;

namespace IxdeFen.Tests
{
    public class Venda
    {
        public string Produto { get; set; }
        public int Qtd { get; set; }
        public decimal Preco { get; set; }
        public DateTime Data { get; set; }
        public int Tipo { get; set; }
    }

    public class Saldo
    {
        public string Nome { get; set; }
        public int Qtd { get; set; }
        public decimal Valor { get; set; }
    }

    public class ExcelTests
    {
        [Fact]
        public void ToExcel_with_column_model_reads_back()
        {
            // Tipo holds raw numbers that the Enum column below turns into TipoCliente member
            // names: 2 comes back as Distribuidor and 1 as Consumidor.
            var vendas = new List<Venda>
            {
                new Venda { Produto = "Caneta", Qtd = 2, Preco = 1.5m, Data = new DateTime(2024, 1, 31), Tipo = 2 },
                new Venda { Produto = "Lápis", Qtd = 3, Preco = 2.25m, Data = new DateTime(2024, 2, 1), Tipo = 1 }
            };
            var colunas = new List<Coluna>
            {
                new Coluna("Produto", "Produto", Formato.Texto, 20, Total.ValorFixo, "Total"),
                new Coluna("Qtd", "Qtd", Formato.Inteiro, 10, Total.SUM),
                new Coluna("Preço", "Preco", Formato.Decimal, 10, Total.AVG),
                new Coluna("Data", "Data", Formato.Data, 12, Total.COUNT),
                new Coluna("Tipo", "Tipo", Formato.Enum, 12, null, null, typeof(Enumeradores.TipoCliente))
            };
            var parametros = new List<ExcelExport.ParameterInfo> { new ExcelExport.ParameterInfo("Filtro", "Todos") };
            byte[] bytes = new ExcelExport().ToExcel("Vendas", vendas, colunas, parametros).ToArray();

            // With false, the first sheet row is read as data and columns are named by their
            // 1-based position, so the parameter block and header arrive as ordinary rows.
            var folha = new ExcelImport().Import(bytes, false).Single();
            Assert.Equal("Vendas", folha.SheetName);
            // The six rows are the parameter name, the parameter value, the header, two sales and
            // the total row.
            Assert.Equal(6, folha.Rows.Count);
            Func<int, object[]> linha = r => folha.Rows[r].Columns.Select(c => c.Value).ToArray();
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, folha.Rows[0].Columns.Select(c => c.Name));
            Assert.Equal(new object[] { "Filtro", null, null, null, null }, linha(0));
            Assert.Equal(new object[] { "Todos", null, null, null, null }, linha(1));
            Assert.Equal(new object[] { "Produto", "Qtd", "Preço", "Data", "Tipo" }, linha(2));
            // Qtd returns as the double 2.0, Data as its OADate serial number and Tipo as the enum
            // member name.
            Assert.Equal(new object[] { "Caneta", 2.0, 1.5, new DateTime(2024, 1, 31).ToOADate(), "Distribuidor" }, linha(3));
            Assert.Equal(new object[] { "Lápis", 3.0, 2.25, new DateTime(2024, 2, 1).ToOADate(), "Consumidor" }, linha(4));
            Assert.Equal("Total", linha(5)[0]);

            using (var pacote = new ExcelPackage(new MemoryStream(bytes)))
            {
                var ws = pacote.Workbook.Worksheets[1];
                // In sheet coordinates the parameters fill rows 1-2, the header row 3, the data
                // rows 4-5 and the totals row 6. The ranges start at the header, whose text SUM,
                // AVERAGE and COUNT skip, so they give 5, 1.875 and 2.
                Assert.Equal("SUM(R3C2:R5C2)", ws.Cells[6, 2].FormulaR1C1);
                Assert.Equal("AVERAGE(R3C3:R5C3)", ws.Cells[6, 3].FormulaR1C1);
                Assert.Equal("COUNT(R3C4:R5C4)", ws.Cells[6, 4].FormulaR1C1);
            }
        }

        [Fact]
        public void Import_from_path_names_columns_from_header_and_leaves_empty_sheet_without_rows()
        {
            string caminho = Path.GetTempFileName();
            try
            {
                var itens = new List<Saldo> { new Saldo { Nome = "a", Qtd = 7, Valor = 12.5m } };
                File.WriteAllBytes(caminho, new ExcelExport().ToExcel("Itens", itens).ToArray());
                // Without the second argument the header row names the columns, leaving the single
                // sale row; without column models the export used the property names.
                var colunas = new ExcelImport().Import(caminho).Single().Rows.Single().Columns;
                Assert.Equal(new[] { "Nome", "Qtd", "Valor" }, colunas.Select(c => c.Name));
                Assert.Equal(new object[] { "a", 7.0, 12.5 }, colunas.Select(c => c.Value));
            }
            finally
            {
                File.Delete(caminho);
            }
            // Header cells sit only in B and D, and data only in A and D. The import spans A to D,
            // naming unheaded columns with an empty string and leaving empty cells null.
            using (var pacote = new ExcelPackage())
            {
                var ws = pacote.Workbook.Worksheets.Add("Lacunas");
                ws.Cells[1, 2].Value = "B";
                ws.Cells[1, 4].Value = "D";
                ws.Cells[2, 1].Value = "a";
                ws.Cells[2, 4].Value = "d";
                var colunas = new ExcelImport().Import(pacote.GetAsByteArray()).Single().Rows.Single().Columns;
                Assert.Equal(new[] { "", "B", "", "D" }, colunas.Select(c => c.Name));
                Assert.Equal(new object[] { "a", null, null, "d" }, colunas.Select(c => c.Value));
            }
            // An empty list still yields the named sheet, but its Rows is null rather than an
            // empty list.
            var vazia = new ExcelImport().Import(new ExcelExport().ToExcel("Vazia", new List<Item>()).ToArray()).Single();
            Assert.Equal("Vazia", vazia.SheetName);
            Assert.Null(vazia.Rows);
        }
    }
}
