/*
 * Tests Util and the extension helpers: text cleaning and formatting, nullable and
 * culture-dependent numbers, hex and zip round trips, image resizing, reflection helpers,
 * promotion-rule parsing, and enum descriptions and listing. EmCultura swaps the thread culture
 * for one block, and the Tela enum gives getListaEnum members with TelaAcesso attributes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace IxdeFen.Tests
{
    /// <summary>
    /// Declared in value order 1, 2, 3, but getListaEnum lists them by category and then order:
    /// Clientes (Cadastro, 1), Caixa (Vendas, 1), Pedidos (Vendas, 2).
    /// </summary>
    public enum Tela
    {
        [TelaAcesso("Vendas", "Pedidos", 2), System.ComponentModel.Description("Pedidos")]
        Pedidos = 1,
        [TelaAcesso("Cadastro", "Clientes", 1)]
        Clientes = 2,
        [TelaAcesso("Vendas", "Caixa", 1), System.ComponentModel.Description("Caixa")]
        Caixa = 3
    }

    public class UtilTests
    {
        static void EmCultura(string cultura, Action acao)
        {
            var anterior = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cultura);
            try { acao(); }
            finally { Thread.CurrentThread.CurrentCulture = anterior; }
        }

        [Fact]
        public void Text_helpers()
        {
            // Remove drops every listed character, whether given as an array or as a string; a
            // null string stays null.
            Assert.Equal("123456", "12.345-6".Remove(new[] { '.', '-' }));
            Assert.Equal("abc", "a-b.c".Remove(".-"));
            Assert.Null(((string)null).Remove(".-"));
            Assert.Equal("abc...", "abcdef".Limitar(3, "..."));
            Assert.Equal("abc", "abc".Limitar(3, "..."));
            Assert.Equal("acao", "ação".RemoverAcentuacao());

            Assert.Equal("05/03/2024", new DateTime(2024, 3, 5).ToDateBR());
            Assert.Equal("05/03/2024", ((DateTime?)new DateTime(2024, 3, 5)).ToDateBR());
            Assert.Equal("", ((DateTime?)null).ToDateBR());

            // With true and "_", spaces become the replacement and other special characters
            // vanish, while by default spaces stay. An empty string gives null, whereas
            // RemoverAcentos turns null into an empty string.
            Assert.Equal("ab_c", "a+b %c&".RemoveCaracteresEspeciais(true, "_"));
            Assert.Equal("ab c", "a+b %c&".RemoveCaracteresEspeciais());
            Assert.Null("".RemoveCaracteresEspeciais());
            Assert.Equal("abc", Util.RemoverAcentos("abc"));
            Assert.Equal("", Util.RemoverAcentos(null));

            // Product codes are trimmed and "/" becomes "__" for HTML; the reverse call restores
            // the slash.
            Assert.Equal("12__34", Util.CodigoProdutoParaHtml(" 12/34 "));
            Assert.Equal("12/34", Util.HtmlProdutoParacdProduto("12__34"));

            // Ten digits format as an area code plus 4-4, eleven as an area code plus 5-4; other
            // lengths come back unformatted, and null comes back empty.
            Assert.Equal("(11) 3456-7890", Util.FormatarTelefone(1134567890));
            Assert.Equal("(11) 98765-4321", Util.FormatarTelefone(11987654321));
            Assert.Equal("12345", Util.FormatarTelefone(12345));
            Assert.Equal("", Util.FormatarTelefone(null));
        }

        [Fact]
        public void Number_helpers()
        {
            Assert.True(((int?)null).IsNullOrZero());
            Assert.True(((decimal?)0m).IsNullOrZero());
            Assert.False(((double?)1.5).IsNullOrZero());
            Assert.Equal(5, ((int?)null).IsNull(5));
            Assert.Equal(2m, ((decimal?)2m).IsNull(1m));
            // ToHorario keeps hours and minutes and drops the seconds; an empty string converts to
            // 0.
            Assert.Equal("08:30", "08:30:00".ToHorario());
            Assert.Equal(42, "42".ConverteInteiro());
            Assert.Equal(0, "".ConverteInteiro());

            EmCultura("en-US", () => Assert.Equal(1.5m, "1.5".ConverteDecimal()));
            EmCultura("pt-BR", () =>
            {
                // Under pt-BR a lone dot is still taken as the decimal point, so "1.5" is 1.5
                // rather than 15, while "1.234,56" reads the dots as grouping and gives 1234.56.
                Assert.Equal(1.5m, "1.5".ConverteDecimal());
                Assert.Equal(1234.56m, "1.234,56".ConverteDecimal());
                Assert.Equal("05/03/2024", Extensions.FormataValor(new DateTime(2024, 3, 5)).ToString());
                Assert.Equal("", Extensions.FormataValor((DateTime?)null).ToString());
                // Positive amounts show red with (D), negatives blue with the absolute value and
                // (C), so -3 gives R$ 3 (C); null gives black R$ 0,0.
                Assert.Equal("<label style=\"color:Red\">R$ 12,50 (D)</label>", Extensions.FormataValor(12.50m).ToString());
                Assert.Equal("<label style=\"color:Blue\">R$ 3 (C)</label>", Extensions.FormataValor(-3m).ToString());
                Assert.Equal("<label style=\"color:Black\">R$ 0,0</label>", Extensions.FormataValor((decimal?)null).ToString());
            });
        }

        [Fact]
        public void Hex_and_compression_round_trip()
        {
            // Each character becomes two hex digits of its code, lowercase in
            // ByteArrayToHexString; Zip and Unzip keep non-ASCII text intact.
            Assert.Equal("416263", Util.ConvertStringToHex("Abc"));
            Assert.Equal("Abc", Util.ConvertHexToString("416263"));
            Assert.Equal("olá, mundo", Util.Unzip(Util.Zip("olá, mundo")));
            Assert.Equal("00ff10", Util.ByteArrayToHexString(new byte[] { 0, 255, 16 }));
            Assert.Equal(new byte[] { 0, 255, 16 }, Util.HexStringToByteArray("00ff10"));
        }

        [Fact]
        public void Image_helpers()
        {
            string pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(pasta);
            try
            {
                string original = Path.Combine(pasta, "o.png"), saida = Path.Combine(pasta, "s.png");
                using (var bmp = new Bitmap(200, 100))
                {
                    using (var g = Graphics.FromImage(bmp))
                        g.FillEllipse(Brushes.Orange, 10, 10, 150, 80);
                    bmp.Save(original, ImageFormat.Png);

                    Func<int, int, bool, Size> redimensionar = (largura, altura, seMaior) =>
                    {
                        Util.ResizeImage(original, saida, largura, altura, seMaior);
                        using (var img = Image.FromFile(saida)) return img.Size;
                    };
                    // The 200x100 source keeps its aspect ratio and is scaled by the smaller of
                    // the width and height ratios, so a width of 100 gives 0.5 and 100x50. With
                    // true the image is not enlarged, so asking for 400 keeps 200x100. With false
                    // it grows to 400x200, and a height limit of 20 gives 0.2 and 40x20.
                    Assert.Equal(new Size(100, 50), redimensionar(100, 1000, true));
                    Assert.Equal(new Size(200, 100), redimensionar(400, 1000, true));
                    Assert.Equal(new Size(400, 200), redimensionar(400, 1000, false));
                    Assert.Equal(new Size(40, 20), redimensionar(100, 20, false));

                    // FixedSize with false returns just the scaled 100x50 image; with true it
                    // returns the whole requested canvas, even one larger than the source.
                    // ScaleImage with true keeps the ratio, and without it returns exactly the
                    // asked size.
                    Assert.Equal(new Size(100, 50), Util.FixedSize(bmp, 100, 100, false).Size);
                    Assert.Equal(new Size(100, 100), Util.FixedSize(bmp, 100, 100, true).Size);
                    Assert.Equal(new Size(400, 400), Util.FixedSize(bmp, 400, 400, true).Size);
                    Assert.Equal(new Size(100, 50), Util.ScaleImage(bmp, 100, 100, true).Size);
                    Assert.Equal(new Size(100, 100), Util.ScaleImage(bmp, 100, 100).Size);
                    using (var stream = File.OpenRead(original))
                        Assert.Equal(new Size(50, 30), Util.ScaleImage(stream, 50, 30).Size);

                    string baixa = Path.Combine(pasta, "b.jpg"), alta = Path.Combine(pasta, "a.jpg");
                    // This Save overload takes a JPEG quality: 5 yields a smaller file than 100,
                    // and both are in JPEG format.
                    bmp.Save(baixa, 5L);
                    bmp.Save(alta, 100L);
                    using (var img = Image.FromFile(baixa))
                        Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
                    Assert.True(new FileInfo(baixa).Length < new FileInfo(alta).Length);
                }
            }
            finally
            {
                Directory.Delete(pasta, true);
            }
        }

        [Fact]
        public void Object_helpers()
        {
            var item = new Item { Nome = " ana ", Qtd = 3 };
            // getValue matches the property name regardless of case and returns the given default
            // when no property matches.
            Assert.Equal(3, item.getValue("QTD"));
            Assert.Equal(9, item.getValue("Falta", 9));
            Util.Trimzator(item);
            Assert.Equal("ana", item.Nome);
            Util.TransformaUpperCase(item);
            Assert.Equal("ANA", item.Nome);
        }

        [Fact]
        public void GetRegrasPromocao_splits_rules_and_parameters()
        {
            // Each rule splits into its full text, its sigla without the hash and brackets, and
            // its comma-separated parameters.
            var regras = Util.getRegrasPromocao("#DESC[10,20] + #BRINDE[5]");
            Assert.Equal(new[] { "#DESC[10,20]", "#BRINDE[5]" }, regras.Select(r => r.regraCompleta));
            Assert.Equal(new[] { "DESC", "BRINDE" }, regras.Select(r => r.siglaRegra));
            Assert.Equal(new[] { "10", "20" }, regras[0].listaParametros);
            Assert.Equal(new[] { "5" }, regras[1].listaParametros);
        }

        [Fact]
        public void GetEnumDescription_uses_attribute_or_name()
        {
            // A member with a description gives that text; PRODUTO gives its own name.
            Assert.Equal("Distribuidor (Activación Pendiente)", Enumeradores.GetEnumDescription(Enumeradores.TipoCliente.DistribuidorAtivacaoPendente));
            Assert.Equal("PRODUTO", Enumeradores.GetEnumDescription(Enumeradores.TipoProduto.PRODUTO));
        }

        [Fact]
        public void GetListaEnum_lists_each_member_above_zero_once_in_order()
        {
            var paises = Enumeradores.getListaEnum<Enumeradores.Paises>();
            Assert.Equal(new[] { 1, 7, 32, 34, 55, 77, 87, 267 }, paises.Select(e => e.Valor));
            Assert.All(paises, e => Assert.Null(e.Descricao));
            Assert.Equal(new[] { 1, 2, 3 }, Enumeradores.getListaEnum<Enumeradores.TipoProduto>().Select(e => e.Valor));

            var telas = Enumeradores.getListaEnum<Tela>();
            Assert.Equal(new[] { 2, 3, 1 }, telas.Select(e => e.Valor));
            Assert.Equal(new[] { "Cadastro", "Vendas", "Vendas" }, telas.Select(e => e.Categoria));
            Assert.Equal(new[] { "Clientes", "Caixa", "Pedidos" }, telas.Select(e => e.Descricao));
            Assert.Equal(new[] { 1, 1, 2 }, telas.Select(e => e.Ordem));
        }
    }
}
