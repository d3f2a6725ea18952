/*
 * Provides string, nullable-number and display helpers as extension and static methods, each
 * independent of the others. The string helpers strip characters, shorten text and drop accents.
 * The nullable helpers test for null or zero or substitute a default. The conversion helpers parse
 * Brazilian-formatted numbers, and the two FormataValor overloads build MVC HTML strings for a
 * date or a signed money amount.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace IxdeFen
{
    public static class Extensions
    {
		#region STRINGS

        /// <summary>
        /// Each listed character is removed wherever it occurs; null or empty input is returned as
        /// is. E.g. "12.345-6".Remove('.', '-') gives "123456".
        /// </summary>
        public static string Remove(this string valor, params char[] chars)
        {
            if (string.IsNullOrEmpty(valor))
                return valor;
            for (int i = 0; i < chars.Length; i++)
            {
                valor = valor.Replace(chars[i].ToString(), "");
            }
            return valor;
        }

        /// <summary>
        /// Works like the char overload, treating each character of chars as one to remove.
        /// </summary>
        public static string Remove(this string valor, string chars)
        {
            if (string.IsNullOrEmpty(valor))
                return valor;
            for (int i = 0; i < chars.Length; i++)
            {
                valor = valor.Replace(chars[i].ToString(), "");
            }
            return valor;
        }

        /// <summary>
        /// Truncates to quantidade characters and only then appends sufixo, so the result can be
        /// longer than quantidade: "abcdef".Limitar(3, "...") gives "abc...".
        /// </summary>
        public static string Limitar(this string texto, int quantidade, string sufixo = null)
        {
            if (string.IsNullOrEmpty(texto))
                return texto;

            if (texto.Length > quantidade)
            {
                texto = texto.Substring(0, quantidade);
                if (!string.IsNullOrEmpty(sufixo))
                    texto += sufixo;
            }
            return texto;
        }

        public static string RemoverAcentuacao(this string texto)
        {
            // FormKD splits an accented letter into its base letter plus a combining mark, e.g.
            // "ç" into "c" and a cedilla.
            string normalized = texto.Normalize(NormalizationForm.FormKD);

            // An ASCII encoding whose fallbacks replace anything it cannot encode with nothing, so
            // the combining marks, and any other non-ASCII character, are dropped: "ação" becomes
            // "acao".
            var encoder = Encoding.GetEncoding(Encoding.ASCII.CodePage, new EncoderReplacementFallback(""), new DecoderReplacementFallback(""));

            byte[] bytes = encoder.GetBytes(normalized);

            return Encoding.ASCII.GetString(bytes);
        }

        #endregion

        #region INTEGER AND DECIMAML

        #region IS NULL AND VALUE ZERO
        public static bool IsNullOrZero(this int? value)
        {
            return !value.HasValue || value.Value == 0;
        }

        public static bool IsNullOrZero(this decimal? value)
        {
            return !value.HasValue || value.Value == 0.0M;
        }

        public static bool IsNullOrZero(this double? value)
        {
            return !value.HasValue || value.Value == 0.0;
        }
        #endregion

        #region IS NULL OR SET DEFAULT VALUE

        public static int IsNull(this int? value, int padrao)
        {
            return value != null ? value.Value : padrao;
        }

        public static decimal IsNull(this decimal? value, decimal padrao)
        {
            return value != null ? value.Value : padrao;
        }

        public static double IsNull(this double? value, double padrao)
        {
            return value != null ? value.Value : padrao;
        }
        #endregion
        #endregion

        #region NUMBERS

        /// <summary>
        /// Keeps the first five characters, e.g. "08:30:00" gives "08:30"; the input must have at
        /// least five.
        /// </summary>
        public static string ToHorario(this string horario)
        {
            return horario.Substring(0, 5);
        }

        public static int ConverteInteiro(this string val)
        {
            // Null or empty gives 0; any other text is parsed with Convert.ToInt32 under the
            // current culture.
            return string.IsNullOrEmpty(val) ? 0 : Convert.ToInt32(val);
        }

        public static decimal ConverteDecimal(this string val)
        {
            // Parsed as pt-BR: without a comma, dots become commas, e.g. "1.5" is parsed as "1,5";
            // with a comma, dots are thousands separators, e.g. "1.234,56".
            return string.IsNullOrEmpty(val) ? 0.0M : Convert.ToDecimal(val.Contains(",") ? val.Replace(".", "") : val.Replace(".", ","), new CultureInfo("pt-BR"));
        }

        public static MvcHtmlString FormataValor(DateTime? valor)
        {
            if (valor.HasValue)
                return new MvcHtmlString(valor.Value.ToString("dd/MM/yyyy"));
            else
                return new MvcHtmlString("");
        }

        /// <summary>
        /// Positive amounts show in red with " (D)", negative ones in blue with " (C)", and null or
        /// zero in black with no suffix. The sign itself is dropped by Math.Abs, so -12 yields a
        /// blue label reading "R$ 12 (C)".
        /// </summary>
        public static MvcHtmlString FormataValor(decimal? valor)
        {
            Color myColor = Color.Black;
            string detalhe = "";
            if (!valor.HasValue || valor == 0.0M)
            {
                valor = 0.0M;
            }
            else
            {

                myColor = valor > 0.0M ? Color.Red : Color.Blue;
                detalhe = valor > 0.0M ? " (D)" : " (C)";
            }


            // The number uses the current culture's ToString, and myColor.Name gives a color name
            // such as "Red" for the style attribute.
            return new MvcHtmlString(string.Format("<label style=\"color:{0}\">R$ {1}{2}</label>", myColor.Name, Math.Abs(valor.Value).ToString(), detalhe));

        }

        #endregion

    }


}
