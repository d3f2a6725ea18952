/*
 * Tests the language cookie and the request-bound Util helpers inside the hosted site, plus
 * BuscaLatitude against the geocoding stub. The host is built once and shared, and each job gets a
 * fresh HttpContext.Current. Devolver copies the cookie SetLanguage wrote to the response into the
 * request, so Buscar reads it back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using IxdeFen.Classes;
using Xunit;

namespace IxdeFen.Tests
{
    /// <summary>
    /// Runs a job inside an ASP.NET application domain that Mono's System.Web hosts in-process
    /// (standing in for IIS) over a folder with the site's Web.config, with one request as
    /// HttpContext.Current.
    /// </summary>
    public class Site : MarshalByRefObject
    {
        /// <summary>
        /// Lazy, so the host and its temporary folder are set up once, on the first Executar, and
        /// then shared by every test.
        /// </summary>
        static readonly Lazy<Site> site = new Lazy<Site>(() =>
        {
            string saida = AppDomain.CurrentDomain.BaseDirectory;
            string pasta = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(pasta, "bin"));
            File.Copy(Path.Combine(saida, "site", "Web.config"), Path.Combine(pasta, "Web.config"));
            // All DLLs from the test output go into bin, where the application domain loads its
            // assemblies, including the one holding Site.
            foreach (string dll in Directory.GetFiles(saida, "*.dll"))
                File.Copy(dll, Path.Combine(pasta, "bin", Path.GetFileName(dll)));
            return (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", pasta);
        });

        public static string Executar(Func<string> job)
        {
            return site.Value.Rodar(job);
        }

        public string Rodar(Func<string> job)
        {
            // SetLanguage changes the thread's UI culture, so that culture is saved here and
            // restored after each job.
            var cultura = Thread.CurrentThread.CurrentUICulture;
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
            try { return job(); }
            finally
            {
                HttpContext.Current = null;
                Thread.CurrentThread.CurrentUICulture = cultura;
            }
        }

        public override object InitializeLifetimeService() { return null; }
    }

    public class WebTests
    {
        static string Devolver()
        {
            var resposta = HttpContext.Current.Response.Cookies["ckSitePelvofen"];
            HttpContext.Current.Request.Cookies.Add(new HttpCookie(resposta.Name, resposta.Value));
            var cookie = Cookies.Buscar();
            return cookie.Idioma + "|" + cookie.IDIdioma;
        }

        [Fact]
        public void SetLanguage_saves_the_cookie_that_Buscar_reads()
        {
            Assert.Equal("en-US|2|en-US", Site.Executar(() =>
            {
                Cookies.SetLanguage("en-US");
                return Devolver() + "|" + Thread.CurrentThread.CurrentUICulture.Name;
            }));
            // In a fresh context with no cookie, the language defaults to pt-BR with id 1.
            Assert.Equal("pt-BR|1", Site.Executar(() =>
            {
                Cookies.SetLanguage();
                return Devolver();
            }));
            // SetLanguage with no argument takes the language from the cookie now in the request,
            // and sets the UI culture back from invariant to es-ES.
            Assert.Equal("es-ES|3|es-ES", Site.Executar(() =>
            {
                Cookies.SetLanguage("es-ES");
                Devolver();
                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                Cookies.SetLanguage();
                return Devolver() + "|" + Thread.CurrentThread.CurrentUICulture.Name;
            }));
        }

        [Fact]
        public void GetIdioma_maps_language_to_id()
        {
            // Matching ignores case, and a language outside the list maps to 1, the pt-BR id.
            Assert.Equal(3, Cookies.GetIdioma("ES-es"));
            Assert.Equal(2, Cookies.GetIdioma("en-us"));
            Assert.Equal(1, Cookies.GetIdioma("fr-FR"));
        }

        [Fact]
        public void Buscar_replaces_an_unreadable_cookie()
        {
            Assert.Equal("pt-BR|1|pt-BR|1", Site.Executar(() =>
            {
                // An unreadable value makes Buscar fall back to pt-BR and write a fresh response
                // cookie; once the bad request cookie is removed, Devolver reads that new cookie
                // back.
                HttpContext.Current.Request.Cookies.Add(new HttpCookie("ckSitePelvofen", "nao-e-base64"));
                var cookie = Cookies.Buscar();
                HttpContext.Current.Request.Cookies.Remove("ckSitePelvofen");
                return cookie.Idioma + "|" + cookie.IDIdioma + "|" + Devolver();
            }));
        }

        [Fact]
        public void Fechar_expires_the_request_cookie()
        {
            Assert.Equal("True", Site.Executar(() =>
            {
                HttpContext.Current.Request.Cookies.Add(new HttpCookie("ckSitePelvofen", "x"));
                Cookies.Fechar();
                var resposta = HttpContext.Current.Response.Cookies;
                DateTime expira = resposta[resposta.AllKeys[0]].Expires;
                // Fechar adds a same-named response cookie dated in the past; the check allows up
                // to two months back.
                return (resposta.AllKeys[0] == "ckSitePelvofen" && expira < DateTime.Now && expira > DateTime.Now.AddMonths(-2)).ToString();
            }));
        }

        [Fact]
        public void EncodePassword_is_hmac_sha1_with_the_machine_key()
        {
            // The hash depends on the machine key in the copied Web.config, and one changed
            // character gives a different value.
            Assert.Equal("rwGl+RwjZRm5yVNkyhcsmgzqc3M=", Site.Executar(() => Util.EncodePassword("Senha@123")));
            Assert.NotEqual("rwGl+RwjZRm5yVNkyhcsmgzqc3M=", Site.Executar(() => Util.EncodePassword("Senha@124")));
        }

        [Fact]
        public void IP_and_ObterCaminhoAplicacao_read_the_request()
        {
            Assert.Equal("127.0.0.1|http://127.0.0.1:80", Site.Executar(() => Util.IP() + "|" + Util.ObterCaminhoAplicacao()));
        }

        [Fact]
        public void BuscaLatitude_asks_the_configured_geocoder()
        {
            using (new Stubs.GeocodeStub("http://127.0.0.1:18765/"))
            {
                // Matches although the input is lowercase and has a trailing space, since the stub
                // trims and ignores case.
                Assert.Equal(new[] { "-23.5613", "-46.6565" }, Util.BuscaLatitude("avenida paulista, 1578, são paulo "));
                Assert.Equal(new[] { "-25.2824", "-57.6350" }, Util.BuscaLatitude("Palacio de López, Asunción"));
                // A ZERO_RESULTS answer gives an empty array.
                Assert.Empty(Util.BuscaLatitude("Rua que não existe, 0"));
            }
            // Once the stub is disposed the request fails, and BuscaLatitude returns null instead
            // of throwing.
            Assert.Null(Util.BuscaLatitude("Palacio de López, Asunción"));
        }
    }
}
