// Stand-in for Google's geocoding service, which these machines cannot reach: an HttpListener on a
// loopback prefix answering GET .../geocode/xml?address=... in the XML form that Util.BuscaLatitude
// reads, for the few addresses of its own table.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace IxdeFen.Stubs
{
    public class GeocodeStub : IDisposable
    {
        static readonly Dictionary<string, string[]> enderecos = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Avenida Paulista, 1578, São Paulo", new[] { "-23.5613", "-46.6565" } },
            { "Praça dos Três Poderes, Brasília", new[] { "-15.7998", "-47.8645" } },
            { "Palacio de López, Asunción", new[] { "-25.2824", "-57.6350" } }
        };

        readonly HttpListener listener = new HttpListener();

        /// <param name="prefixo">A loopback prefix such as http://127.0.0.1:18765/.</param>
        public GeocodeStub(string prefixo)
        {
            listener.Prefixes.Add(prefixo);
            listener.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        void Atender()
        {
            while (listener.IsListening)
            {
                HttpListenerContext contexto;
                try { contexto = listener.GetContext(); }
                catch (Exception) { return; }

                string[] local;
                string endereco = (contexto.Request.QueryString["address"] ?? "").Trim();
                // Google's service geocodes free text and returns address components and a
                // formatted address; this stub answers only exact, case-insensitive matches of its
                // table after trimming, and gives just the location.
                string xml = contexto.Request.Url.AbsolutePath.EndsWith("/geocode/xml") && enderecos.TryGetValue(endereco, out local)
                    ? "<status>OK</status><result><geometry><location><lat>" + local[0] + "</lat><lng>" + local[1] + "</lng></location></geometry></result>"
                    : "<status>ZERO_RESULTS</status>";
                byte[] corpo = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><GeocodeResponse>" + xml + "</GeocodeResponse>");
                contexto.Response.ContentType = "application/xml; charset=UTF-8";
                contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
                contexto.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
