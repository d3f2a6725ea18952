/*
 * Defines a result envelope for operations. Retorno carries a message, an error flag, a numeric
 * code, an optional URL and a list of alerts, each alert holding a message and sub-messages. Each
 * family of setSucesso and setErro overloads funnels into one method, which fills in a default
 * Portuguese message and keeps code 0 for success. RetornoExtensions adds a helper that appends a
 * new alert by its message.
 */
using IxdeFen;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;

namespace IxdeFen
{
    [Serializable]
    public class Retorno
    {
        public string Mensagem { get; set; }
        public bool Error { get; set; }
        public int Codigo { get; set; }
        public string URL { get; set; }
        public List<RetornoAlerta> Alertas { get; set; }

        /// <summary>
        /// Alertas starts as an empty list, so alerts can be added without a null check.
        /// </summary>
        public Retorno() { Alertas = new List<RetornoAlerta>(); }

        public void setSucesso()
        {
            this.setSucesso(null);
        }

        public void setSucesso(string _Mensagem)
        {
            this.Error = false;
            this.Codigo = 0;
            // A null or empty message is replaced with the default success text.
            this.Mensagem = (string.IsNullOrEmpty(_Mensagem)) ? "Ação realizada com sucesso!" : _Mensagem;
        }

        public void setErro()
        {
            this.setErro(null, 0);
        }

        public void setErro(string _Mensagem)
        {
            this.setErro(_Mensagem, 0);
        }

        public void setErro(int _Codigo)
        {
            this.setErro(null, _Codigo);
        }

        public void setErro(string _Mensagem, int _Codigo)
        {
            this.Error = true;
            // An error code is never 0, the value setSucesso uses for success: 0 becomes 1, so
            // setErro("x") gives Codigo 1.
            this.Codigo = (_Codigo == 0) ? 1 : _Codigo;
            this.Mensagem = (string.IsNullOrEmpty(_Mensagem)) ? "Ocorreu um erro inesperado!" : _Mensagem;
        }
    }

    [Serializable]

    public class RetornoAlerta
    {
        public string Mensagem { get; set; }
        public List<string> SubMensagens { get; set; }

        public RetornoAlerta() { SubMensagens = new List<string>(); }
        public RetornoAlerta(string mensagem) {
            Mensagem = mensagem;
            SubMensagens = new List<string>();
        }
    }

    public static class RetornoExtensions {
        public static void AddAlerta(this List<RetornoAlerta> lista, string mensagem) {
            if(lista == null)
                lista = new List<RetornoAlerta>();
            // Each alert is created with an empty SubMensagens list.
            lista.Add(new RetornoAlerta(mensagem));
        }

        public static void Add(this List<string> lista, string texto)
        {
            if (lista == null)
                lista = new List<string>();
            lista.Add(texto);
        }
    }
}
