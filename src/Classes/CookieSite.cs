/*
 * Stores the visitor's language choice in a browser cookie named ckSitePelvofen and applies it to
 * the current request thread. CookieSite holds the values. Salvar turns it into JSON, then UTF-8
 * bytes, then the output of Crypto's Compress, then Base64 for the cookie value. Buscar undoes
 * those steps in reverse order. SetLanguage reads through Buscar, fills in defaults, saves, then
 * sets the thread's UI culture, and Fechar expires the cookie. Every method except GetIdioma
 * catches its own exceptions, so callers see no failure from them.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace IxdeFen.Classes
{
    public class Cookies
    {

        /// <summary>
        /// Seta o idioma no site
        /// </summary>
        /// <param name="idioma"></param>
        public static void SetLanguage(string idioma = null)
        {
            try
            {
                CookieSite cookie = Buscar();
                if (cookie == null)
                {
                    cookie = new CookieSite();
                    // When there is no cookie yet, a missing or empty idioma falls back to
                    // "pt-BR", and Indicacao starts as null.
                    cookie.Idioma = (string.IsNullOrEmpty(idioma)) ? "pt-BR" : idioma;
                    cookie.Indicacao = null;
                    cookie.IDIdioma = Cookies.GetIdioma(cookie.Idioma);
                    
                }
                else
                {
                    // An existing cookie keeps its stored language when no idioma is passed.
                    // IDIdioma is still recomputed, so it always matches Idioma.
                    cookie.Idioma = (string.IsNullOrEmpty(idioma)) ? cookie.Idioma : idioma;
                    cookie.IDIdioma = Cookies.GetIdioma(cookie.Idioma);
                }

                // The culture is built before saving. A name that CultureInfo rejects throws here,
                // and the catch then skips both the save and the culture change.
                CultureInfo cultura = new CultureInfo(cookie.Idioma);
                Salvar(cookie);
                // Only the current thread's UI culture changes; CurrentCulture, which drives
                // number and date formatting, is left as it was.
                Thread.CurrentThread.CurrentUICulture = cultura;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps a culture name to a numeric language id, ignoring case: "EN-US" gives 2, "es-es"
        /// gives 3, and anything else, including "pt-BR", gives 1. A null name throws, because
        /// ToLower is called on it.
        /// </summary>
        public static int GetIdioma(string idioma)
        {
            if (idioma.ToLower() == "en-us")
            {
                return 2;
            }
            else if (idioma.ToLower() == "es-es")
            {
                return 3;
            }

            return 1;
        }

        /// <summary>
        /// Método para fechar a sessão do usuário
        /// </summary>
        public static void Fechar()
        {
            try
            {
                HttpCookie cookie = HttpContext.Current.Request.Cookies["ckSitePelvofen"];
                if (cookie != null)
                {
                    // Browsers drop a cookie whose expiry lies in the past, so sending it back
                    // dated one month earlier removes it.
                    cookie.Expires = DateTime.Now.AddMonths(-1);
                    HttpContext.Current.Response.Cookies.Add(cookie);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void Salvar(CookieSite valor)
        {
            try
            {
                string json = new JavaScriptSerializer().Serialize(valor);
                byte[] data = Encoding.UTF8.GetBytes(json);

                // Buscar must undo these steps in reverse order (Base64, Decompress, UTF-8, JSON),
                // or cookies already stored can no longer be read.
                byte[] compressedData = new Crypto().Compress(data);
                HttpCookie cookie = new HttpCookie("ckSitePelvofen");
                // Each save resets the expiry to one month from now, so the cookie lasts a month
                // after the last save.
                cookie.Expires = DateTime.Now.AddMonths(1);
                cookie.Value = Convert.ToBase64String(compressedData);

                HttpContext.Current.Response.Cookies.Add(cookie);
            }
            catch (Exception)
            {
            }
        }

        public static CookieSite Buscar()
        {
            try
            {
                HttpCookie cookie = HttpContext.Current.Request.Cookies.Get("ckSitePelvofen");
                if (cookie != null)
                {
                    byte[] compressedData = Convert.FromBase64String(cookie.Value);

                    string json = Encoding.UTF8.GetString(new Crypto().Decompress(compressedData));
                    CookieSite auxiliar = new JavaScriptSerializer().Deserialize<CookieSite>(json);
                    if (auxiliar != null)
                    {
                        return auxiliar;
                    }
                }
                // A missing cookie, or JSON that deserializes to null, yields null. A corrupt
                // cookie is handled differently and replaced below.
                return null;
            }
            catch (Exception)
            {
                // Any decoding failure (bad Base64, data Decompress rejects, bad JSON) overwrites
                // the cookie with a pt-BR default and returns that default.
                CookieSite cookie = new CookieSite();
                cookie.Idioma = "pt-BR";
                cookie.Indicacao = null;
                cookie.IDIdioma = Cookies.GetIdioma(cookie.Idioma);
                Salvar(cookie);
                return cookie;
            }
        }

    }

    /// <summary>
    /// JavaScriptSerializer writes these properties into the cookie, so their names are the JSON
    /// keys. Renaming one makes stored cookies deserialize without that value.
    /// </summary>
    [Serializable]
    public class CookieSite
    {
        //Variável para recuperar a session do idioma
        public int IDIdioma { get; set; }
        public string Idioma { get; set; }
        public int? Indicacao { get; set; }
    }
}
