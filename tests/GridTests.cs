/*
 * Checks the string-named Like and OrderBy extensions in two settings. One runs them as SQL
 * through LINQ to SQL on an in-memory SQLite table of four names; the other runs them on plain
 * lists and nested property paths.
 */
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using Mono.Data.Sqlite;
using Xunit;

namespace IxdeFen.Tests
{
    [Table(Name = "Pessoa")]
    public class Pessoa
    {
        [Column(IsPrimaryKey = true)] public int Id { get; set; }
        [Column] public string Nome { get; set; }
    }

    // SQLite stands in for SQL Server: LINQ to SQL's generated SQL runs there as it is.
    [Provider(typeof(System.Data.Linq.SqlClient.Sql2008Provider))]
    public class Banco : DataContext
    {
        public Banco(SqliteConnection conexao) : base(conexao) { }
        public Table<Pessoa> Pessoas { get { return GetTable<Pessoa>(); } }
    }

    public class GridTests
    {
        static Banco Abrir()
        {
            // An in-memory database lives only while its connection stays open, so the table and
            // rows are created on the very connection Banco then uses.
            var conexao = new SqliteConnection("Data Source=:memory:");
            conexao.Open();
            using (var cmd = new SqliteCommand("CREATE TABLE Pessoa (Id INTEGER PRIMARY KEY, Nome TEXT)", conexao))
                cmd.ExecuteNonQuery();
            string[] nomes = { "Mariana", "Carlos", "Maria", "Ana" };
            for (int i = 0; i < nomes.Length; i++)
                using (var cmd = new SqliteCommand("INSERT INTO Pessoa (Id, Nome) VALUES (@id, @nome)", conexao))
                {
                    cmd.Parameters.AddWithValue("@id", i + 1);
                    cmd.Parameters.AddWithValue("@nome", nomes[i]);
                    cmd.ExecuteNonQuery();
                }
            return new Banco(conexao);
        }

        [Fact]
        public void Like_and_OrderBy_run_as_sql()
        {
            using (var banco = Abrir())
            {
                IQueryable<Pessoa> pessoas = banco.Pessoas;
                // Only Mariana and Maria contain "ari"; descending order puts Mariana first
                // because it extends Maria.
                Assert.Equal(new[] { "Mariana", "Maria" }, pessoas.Like("Nome", "ari").OrderBy("Nome", "desc").Select(p => p.Nome).ToArray());
                Assert.Equal(new[] { "Ana", "Carlos", "Maria", "Mariana" }, pessoas.OrderBy("Nome", "asc").Select(p => p.Nome).ToArray());
            }
        }

        [Fact]
        public void OrderBy_on_a_list_ignores_case_of_name_and_order()
        {
            var itens = new List<Item> { new Item { Qtd = 2 }, new Item { Qtd = 3 }, new Item { Qtd = 1 } };
            // Property name and direction are matched regardless of case, so "qtd" with "ASC" and
            // "QTD" with "desc" both work.
            Assert.Equal(new[] { 1, 2, 3 }, itens.OrderBy("qtd", "ASC").Select(i => i.Qtd));
            Assert.Equal(new[] { 3, 2, 1 }, itens.OrderBy("QTD", "desc").Select(i => i.Qtd));
            var pedidos = new List<Pedido> { new Pedido { Cliente = new Item { Nome = "b" } }, new Pedido { Cliente = new Item { Nome = "a" } } };
            // A dotted path sorts by a nested property, here Cliente.Nome.
            Assert.Equal(new[] { "a", "b" }, pedidos.AsQueryable().OrderBy("Cliente.Nome", "asc").Select(p => p.Cliente.Nome));
            var vazia = new List<Item>();
            // On an empty list OrderBy returns the very same instance, not a new sequence.
            Assert.Same(vazia, vazia.OrderBy("Qtd", "asc"));
        }
    }
}
