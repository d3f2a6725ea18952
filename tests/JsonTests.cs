/*
 * Tests NinjaSerializer output and input, CustomJsonResult run inside the ASP.NET host from
 * WebTests, and the state setters of Retorno and NinjaGrid.Result. The model classes here also
 * serve the Excel, grid and util tests. Their expected JSON pins down member order, null handling,
 * skipped empty lists and cycle cutting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Xunit;

namespace IxdeFen.Tests
{
    public class Item
    {
        public string Nome { get; set; }
        public int Qtd { get; set; }
    }

    public class Pedido
    {
        public string Texto { get; set; }
        public decimal Valor { get; set; }
        public bool Ativo { get; set; }
        public DateTime Data { get; set; }
        public string Nulo { get; set; }
        public Enumeradores.TipoCliente Tipo { get; set; }
        public Item Cliente { get; set; }
        public List<Item> Itens { get; set; }
        public List<int> Numeros { get; set; }
        /// <summary>
        /// Vazia is left empty in the test, and the expected JSON has no Vazia key, so an empty
        /// list is omitted while the null Nulo is written as null.
        /// </summary>
        public List<Item> Vazia { get; set; }
    }

    public class Conta
    {
        public string Nome { get; set; }
        public List<Lancamento> Lancamentos { get; set; }
        public List<bool> Pagos { get; set; }
        /// <summary>
        /// Valores is a public field, not a property, yet it still appears in the expected JSON.
        /// </summary>
        public List<decimal> Valores;
    }

    public class Lancamento
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Points back to its Conta, forming a cycle; the expected output writes that inner Conta
        /// as null.
        /// </summary>
        public Conta Conta { get; set; }
    }

    public class JsonTests
    {
        /// <summary>
        /// Controller is abstract, and ControllerContext needs an instance.
        /// </summary>
        class Controlador : Controller { }

        [Fact]
        public void Serialize_writes_every_kind_of_value_with_invariant_decimals()
        {
            var pedido = new Pedido
            {
                Texto = "diz \"oi\"\nfim", Valor = 1234.5m, Ativo = true, Data = new DateTime(2024, 3, 5, 14, 7, 9),
                Tipo = Enumeradores.TipoCliente.Distribuidor, Cliente = new Item { Nome = "Ana", Qtd = 1 },
                Itens = new List<Item> { new Item { Nome = "a", Qtd = 2 }, new Item { Nome = "b", Qtd = 3 } },
                Numeros = new List<int> { 1, 2 }, Vazia = new List<Item>()
            };
            var anterior = Thread.CurrentThread.CurrentCulture;
            // pt-BR uses a comma for decimals, so 1234.5 in the output proves numbers are written
            // invariantly; the check after the first assert shows the thread culture is left as
            // found.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                Assert.Equal("{\"Texto\":\"diz \\\"oi\\\"\\u000afim\",\"Valor\":1234.5,\"Ativo\":true,\"Data\":\"2024-03-05T14:07:09\","
                    + "\"Nulo\":null,\"Tipo\":\"Distribuidor\",\"Cliente\":{\"Nome\":\"Ana\",\"Qtd\":1},"
                    + "\"Itens\":[{\"Nome\":\"a\",\"Qtd\":2},{\"Nome\":\"b\",\"Qtd\":3}],\"Numeros\":[1,2]}",
                    NinjaSerializer.Serialize(pedido));
                Assert.Equal("pt-BR", Thread.CurrentThread.CurrentCulture.Name);

                var conta = new Conta { Nome = "caixa", Pagos = new List<bool> { true, false }, Valores = new List<decimal> { 1.5m, 2m } };
                // A null list element is written as null.
                conta.Lancamentos = new List<Lancamento> { new Lancamento { Id = Guid.Empty, Conta = conta }, null };
                Assert.Equal("{\"Nome\":\"caixa\",\"Lancamentos\":[{\"Id\":\"" + Guid.Empty + "\",\"Conta\":null},null],"
                    + "\"Pagos\":[true,false],\"Valores\":[1.5,2]}", NinjaSerializer.Serialize(conta));
                Assert.Equal("[{\"Nome\":\"a\",\"Qtd\":1},null]", NinjaSerializer.Serialize(new object[] { new Item { Nome = "a", Qtd = 1 }, null }));
                Assert.Equal("[0.5,\"" + Guid.Empty + "\",\"Consumidor\",null]",
                    NinjaSerializer.Serialize(new List<object> { 0.5m, Guid.Empty, Enumeradores.TipoCliente.Consumidor, null }));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = anterior;
            }
        }

        [Fact]
        public void Deserialize_reads_json_and_null()
        {
            var item = NinjaSerializer.Deserialize<Item>("{\"Nome\":\"x\",\"Qtd\":2}");
            Assert.Equal("x", item.Nome);
            Assert.Equal(2, item.Qtd);
            Assert.Null(NinjaSerializer.Deserialize<Item>(null));
        }

        // Runs inside the ASP.NET host: under Mono, a new HttpRequest in the test domain turns its
        // configuration away from App.config, which BuscaLatitude's test reads.
        static string Executar(CustomJsonResult resultado)
        {
            // The StringWriter receives the response body; the Flush below pushes buffered output
            // into it before it is read.
            var writer = new StringWriter();
            var http = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(writer));
            resultado.ExecuteResult(new ControllerContext(new HttpContextWrapper(http), new RouteData(), new Controlador()));
            http.Response.Flush();
            // Content type and body are joined by a bar, so one string comparison checks both.
            return http.Response.ContentType + "|" + writer;
        }

        [Fact]
        public void CustomJsonResult_writes_data_denies_get_and_skips_null()
        {
            Assert.Equal("application/json|{\"Nome\":\"a\",\"Qtd\":1}", Site.Executar(() => Executar(
                new CustomJsonResult { Data = new Item { Nome = "a", Qtd = 1 }, JsonRequestBehavior = JsonRequestBehavior.AllowGet })));
            // With Data null the content type is still set, but nothing is written.
            Assert.Equal("application/json|", Site.Executar(() => Executar(new CustomJsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet })));
            // The request built by Executar counts as a GET, so leaving JsonRequestBehavior at its
            // default makes the result throw.
            Assert.Throws<InvalidOperationException>(() => Site.Executar(() => Executar(new CustomJsonResult { Data = 1 })));
        }

        [Fact]
        public void Retorno_sets_success_and_error_with_defaults()
        {
            var r = new Retorno();
            // With no arguments, setErro uses code 1 and a fixed message, and setSucesso uses code
            // 0 and its own message; a given message or code replaces the default.
            r.setErro();
            Assert.True(r.Error);
            Assert.Equal(1, r.Codigo);
            Assert.Equal("Ocorreu um erro inesperado!", r.Mensagem);
            r.setErro("falhou", 7);
            Assert.Equal(7, r.Codigo);
            Assert.Equal("falhou", r.Mensagem);
            r.setSucesso();
            Assert.False(r.Error);
            Assert.Equal(0, r.Codigo);
            Assert.Equal("Ação realizada com sucesso!", r.Mensagem);
            r.setSucesso("ok");
            Assert.Equal("ok", r.Mensagem);

            // AddAlerta adds an alert with the given text and an empty SubMensagens list.
            r.Alertas.AddAlerta("atenção");
            Assert.Equal("atenção", r.Alertas[0].Mensagem);
            Assert.Empty(r.Alertas[0].SubMensagens);
        }

        [Fact]
        public void NinjaGrid_result_sets_error_and_clears_it()
        {
            var r = new NinjaGrid.Result<Item>();
            // setError defaults the code to 500; setSuccess resets the code to 0 and clears the
            // message.
            r.setError("x");
            Assert.True(r.error);
            Assert.Equal(500, r.errorCode);
            r.setError("y", 404);
            Assert.Equal(404, r.errorCode);
            r.setSuccess();
            Assert.False(r.error);
            Assert.Equal(0, r.errorCode);
            Assert.Null(r.message);
        }
    }
}
