/*
 * Exports two products to a workbook with a text column and an integer column totalled by SUM,
 * writes it to the path given as the first argument, then imports that file and prints its sheets
 * as JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxdeFen;

namespace Exemplo
{
    public class Produto
    {
        public string Nome { get; set; }
        public int Quantidade { get; set; }
    }

    public class Program
    {
        public static void Main(string[] args)
        {
            var produtos = new List<Produto>
            {
                new Produto { Nome = "Caneta", Quantidade = 3 },
                new Produto { Nome = "Caderno", Quantidade = 5 }
            };
            var colunas = new List<ExcelExport.ColumnModel>
            {
                new ExcelExport.ColumnModel("Produto", "Nome", ExcelExport.CellFormatType.Texto, 20),
                new ExcelExport.ColumnModel("Quantidade", "Quantidade", ExcelExport.CellFormatType.Inteiro, 12, ExcelExport.TotalColumnType.SUM)
            };
            using (MemoryStream planilha = new ExcelExport().ToExcel("Produtos", produtos, colunas))
            {
                // A path must be given as the first argument; with none, args[0] throws
                // IndexOutOfRangeException before anything is written.
                File.WriteAllBytes(args[0], planilha.ToArray());
            }
            Console.WriteLine(NinjaSerializer.Serialize(new ExcelImport().Import(args[0])));
        }
    }
}
