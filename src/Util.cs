/*
 * Groups independent static helpers for the web site. They cover date formatting, text conversions
 * (accent stripping, hex, gzip with a length prefix), password hashing keyed by the machine key, a
 * geocoding lookup over HTTP, image resizing and JPEG saving, reflection-based property access,
 * phone formatting, client IP lookup and parsing of promotion formulas into regrasPromocao items.
 * Several pairs undo each other's encoding and must keep matching formats: Zip and Unzip, the hex
 * converters, and the two product-code converters. Helpers that read HttpContext.Current work only
 * inside a request.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Xml;

namespace IxdeFen
{
    public static class Util
    {
        /// <summary>
        /// Uses the dd/MM/yyyy pattern, in which .NET replaces '/' with the current culture's date
        /// separator. A null value gives an empty string.
        /// </summary>
        public static string ToDateBR(this DateTime? data)
        {
            if (data.HasValue)
            {
                return data.Value.ToString("dd/MM/yyyy");
            }
            return "";
        }

        public static string ToDateBR(this DateTime data)
        {
            return data.ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// él -> el
        /// ñ -> n
        /// 
        /// http://stackoverflow.com/questions/2031299/convert-a-string-with-utf-8-character-content-to-ascii-with-c-sharp
        /// http://stackoverflow.com/questions/3054747/why-doesnt-net-support-conversion-between-utf-8-and-ascii-as-standard
        /// </summary>
        public static string RemoveCaracteresEspeciais(this string texto, bool removeEspacos = false, string espaco = "")
        {
            // Null or empty input returns null, not an empty string; RemoverAcentos behaves
            // differently here.
            if (string.IsNullOrEmpty(texto))
            {
                return null;
            }

            // Encodes into the single-byte ISO-8859-8 code page and reads the bytes back as UTF-8.
            // Characters the code page lacks go through the encoder's fallback, and only bytes
            // below 0x80 come back unchanged from the UTF-8 read.
            byte[] bytes = Encoding.GetEncoding("ISO-8859-8").GetBytes(texto);
            string textConverted = Encoding.UTF8.GetString(bytes);

            // Spaces are replaced by espaco only when removeEspacos is true; with the default
            // espaco of "" they are simply dropped.
            if (!string.IsNullOrEmpty(textConverted) & removeEspacos)
            {
                textConverted = textConverted.Replace(" ", espaco);
            }

            textConverted = textConverted.Remove("+%&");

            return textConverted;

        }

        /// <summary>
        /// método que próprio .net usa para encriptar senha
        /// </summary>
        public static string EncodePassword(string password)
        {
            // Reads validationKey from the application's machineKey section, so stored hashes
            // match only while that key stays the same.
            MachineKeySection section = WebConfigurationManager.OpenWebConfiguration(System.Web.Hosting.HostingEnvironment.ApplicationVirtualPath).GetSection("system.web/machineKey") as MachineKeySection;
            byte[] bIn;
            byte[] bRet;

            HMACSHA1 hashAlgo = null;

            // The password is hashed as UTF-16 bytes (Encoding.Unicode), so the same text in
            // another encoding would not match. HMAC-SHA1 output is 20 bytes, so the returned
            // Base64 string is always 28 characters long.
            hashAlgo = new HMACSHA1();
            // ValidationKey is a hex string; HexToByte turns it into the HMAC key bytes.
            hashAlgo.Key = HexToByte(section.ValidationKey);


            // Encode the string to an array of bytes.  
            bIn = Encoding.Unicode.GetBytes(password);

            // Hash the value.  
            bRet = hashAlgo.ComputeHash(bIn);

            // Convert result back to a string.    
            return Convert.ToBase64String(bRet);
        }


        /// <summary>
        /// Reads two hex digits per byte, so "0AFF" gives {0x0A, 0xFF}. An odd trailing digit is
        /// ignored, because the length is halved with integer division.
        /// </summary>
        private static byte[] HexToByte(string hexString)
        {
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }

        /// <summary>
        /// Returns latitude then longitude, as the text of the first location element. The list is
        /// empty when the response has no such element, and the method returns null when the
        /// request or XML parsing throws.
        /// </summary>
        public static List<string> BuscaLatitude(string sEndereco)
        {
            List<string> retorno = new List<string>();
            // The UrlGeocode app setting overrides the URL and must contain {0} where the escaped
            // address goes.
            string url = WebConfigurationManager.AppSettings["UrlGeocode"] ?? "https://maps.google.com/maps/api/geocode/xml?address={0}&sensor=true";

            url = string.Format(url, Uri.EscapeDataString(sEndereco));

            try
            {
                string result = GetUrl(url);
                XmlDocument doc = new XmlDocument();
                // A null XmlResolver stops LoadXml from fetching external DTDs or entities named
                // in the response.
                doc.XmlResolver = null;
                doc.LoadXml(result);
                XmlNode node = null;
                node = doc.GetElementsByTagName("location")[0];

                if (node != null)
                {
                    string lat = node["lat"].InnerXml;
                    string lng = node["lng"].InnerXml;
                    retorno.Add(lat);
                    retorno.Add(lng);
                }

                return retorno;
            }
            catch (Exception)
            { return null; }
        }

        /// <summary>
        /// Downloads the whole response body as one string; StreamReader uses a byte-order mark if
        /// present and UTF-8 otherwise.
        /// </summary>
        private static string GetUrl(string url)
        {
            String result = String.Empty;
            WebClient client = new WebClient();

            using (Stream stream = client.OpenRead(url))
            {
                result = new StreamReader(stream).ReadToEnd();
            }

            return result;
        }

        /// <summary>
        /// Appends each UTF-16 code unit as at least two lowercase hex digits, so "Az" gives
        /// "417a". A code unit above 0xFF produces more than two digits.
        /// </summary>
        public static string ConvertStringToHex(string asciiString)
        {
            string hex = "";
            string value = asciiString;

            for (int i = 0; i < value.Length; i++)
            {
                hex += String.Format("{0:x2}", (int)value[i]);
            }
            return hex;
        }

        /// <summary>
        /// Consumes two hex digits per character, so it reverses ConvertStringToHex only for
        /// characters up to U+00FF. An odd-length input throws on its last Substring; for example,
        /// "ABC" leaves "C".
        /// </summary>
        public static string ConvertHexToString(string HexValue)
        {
            string StrValue = "";
            for (; HexValue.Length > 0; HexValue = HexValue.Substring(2, HexValue.Length - 2))
            {
                StrValue += Convert.ToChar(Convert.ToUInt32(HexValue.Substring(0, 2), 16)).ToString();
            }
            return StrValue;
        }

        /// <summary>
        /// http://www.dotnetcurry.com/ShowArticle.aspx?ID=435
        /// </summary>
        public static string Zip(string text)
        {
            // The output is a 4-byte original UTF-8 length from BitConverter in machine byte
            // order, followed by the gzip data, all as lowercase hex. On little-endian hardware
            // "abc" starts with "03000000".
            var buffer = Encoding.UTF8.GetBytes(text);
            var ms = new MemoryStream();
            // leaveOpen is true, so ms survives the GZipStream dispose, which flushes the final
            // compressed block into it.
            using (var zip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress, true))
            {
                zip.Write(buffer, 0, buffer.Length);
            }
            //Ensure everything is written to ms before Satan is unleashed
            ms.Position = 0;
            var compressed = new byte[ms.Length];
            ms.Read(compressed, 0, compressed.Length);
            var gzBuffer = new byte[compressed.Length + 4];
            System.Buffer.BlockCopy(compressed, 0, gzBuffer, 4, compressed.Length);
            // The length prefix fills the first four bytes, which the copy above left free.
            System.Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gzBuffer, 0, 4);
            return ByteArrayToHexString(gzBuffer);
        }

        /// <summary>
        /// http://www.dotnetcurry.com/ShowArticle.aspx?ID=435
        /// </summary>
        public static string Unzip(String compressedText)
        {
            // Expects exactly the layout Zip produces; the 4-byte prefix alone decides the size of
            // the output buffer.
            byte[] gzBuffer = HexStringToByteArray(compressedText);
            using (MemoryStream ms = new MemoryStream())
            {
                int msgLength = BitConverter.ToInt32(gzBuffer, 0);
                ms.Write(gzBuffer, 4, gzBuffer.Length - 4);
                byte[] buffer = new byte[msgLength];
                ms.Position = 0;
                using (var zip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress))
                {
                    int lidos = 0, n;
                    // Read may return fewer bytes than requested, so it loops until the buffer is
                    // full or the stream ends.
                    while (lidos < buffer.Length && (n = zip.Read(buffer, lidos, buffer.Length - lidos)) > 0)
                        lidos += n;
                }
                return Encoding.UTF8.GetString(buffer);
            }
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, so {0x0A, 0xFF} gives "0aff" and the output is
        /// twice the input length.
        /// </summary>
        public static string ByteArrayToHexString(byte[] byteArray)
        {
            var sb = new StringBuilder(byteArray.Length * 2);
            foreach (byte b in byteArray)
            {
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reverses ByteArrayToHexString and accepts either letter case. An odd-length string
        /// throws on its final one-character pair.
        /// </summary>
        public static byte[] HexStringToByteArray(String hex)
        {
            var numberChars = hex.Length;
            var bytes = new byte[numberChars / 2];
            for (var i = 0; i < numberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        public static string ObterCaminhoAplicacao()
        {
            if (HttpContext.Current.Request.Url != null)
            {
                return string.Format("{0}://{1}:{2}", HttpContext.Current.Request.Url.Scheme, HttpContext.Current.Request.Url.DnsSafeHost, HttpContext.Current.Request.Url.Port);
            }
            else
            {
                return "http://localhost:34145";
            }
        }

        /// <summary>
        /// Replaces each "/" with "__", so "AB/12" gives "AB__12". Null or whitespace-only codes
        /// come back unchanged and untrimmed.
        /// </summary>
        public static string CodigoProdutoParaHtml(string cdProduto)
        {
            if (!string.IsNullOrWhiteSpace(cdProduto))
            {
                return cdProduto.Trim().Replace("/", "__");
            }
            else
            {
                return cdProduto;
            }
        }

        /// <summary>
        /// Reverses CodigoProdutoParaHtml, but a whitespace-only code is trimmed to "". A code that
        /// already contained "__" comes back with a slash.
        /// </summary>
        public static string HtmlProdutoParacdProduto(string cdProduto)
        {
            if (!string.IsNullOrEmpty(cdProduto))
            {
                return cdProduto.Trim().Replace("__", "/");
            }
            else
            {
                return cdProduto;
            }
        }

        /// <summary>
        /// Procedimento que realiza o redimensionemento de uma imagem
        /// Caso newWdith seja maior que a largura original da imagem e onlyResizeIfWider seja true a 
        /// imagem sera apenas copiada sem redimensionamento
        /// </summary>
        /// <param name="originalFile">Caminho do arquivo original.</param>
        /// <param name="newFile">Caminho do arquivo de saída.</param>
        /// <param name="newWidth">Nova gargura da imagem.</param>
        /// <param name="maxHeight">Nova altura da imagem.</param>
        /// <param name="onlyResizeIfWider"> Não redimensionar caso a imagem nao exceda os limites estabelecidos.</param>
        public static void ResizeImage(String originalFile, String newFile, int newWidth, int maxHeight, bool onlyResizeIfWider)
        {

            // FromFile keeps originalFile locked until fullSizeImg is disposed. That happens
            // before newImg is saved, so newFile may be the same path.
            System.Drawing.Image fullSizeImg = System.Drawing.Image.FromFile(originalFile);

            fullSizeImg.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone); //rotaciona 180° para questão de perde de informações da imagem.
            fullSizeImg.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone); //rotaciona novamente 180° para voltar a posição original

            // Preliminary check...
            if (onlyResizeIfWider)
                if (fullSizeImg.Width <= newWidth)
                    newWidth = fullSizeImg.Width;

            // Calcula a proporção..
            int newHeight = fullSizeImg.Height * newWidth / fullSizeImg.Width;

            // Height follows from the width with integer division, keeping the aspect ratio. If it
            // exceeds maxHeight, the width is recomputed from maxHeight instead. For example,
            // 1000x500 with newWidth 200 and maxHeight 80 gives height 100, which is over 80, so
            // the result is 160x80.
            if (newHeight > maxHeight)
            {
                // Resize com base na altura...
                newWidth = fullSizeImg.Width * maxHeight / fullSizeImg.Height;
                newHeight = maxHeight;
            }

            // Even when onlyResizeIfWider kept the original width, the image still shrinks if its
            // height passes maxHeight.
            System.Drawing.Image newImg = fullSizeImg.GetThumbnailImage(newWidth, newHeight, null, System.IntPtr.Zero);

            // Cleanup
            fullSizeImg.Dispose();

            newImg.Save(newFile);
            newImg.Dispose();
        }

        /// <summary>
        /// Finds a readable public property of the object's runtime type by name, ignoring case,
        /// and returns the value of the first match. defaultValue is used only when no property
        /// matches, not when the matched value is null. A null obj or nmProperty throws.
        /// </summary>
        public static object getValue<T>(this T obj, string nmProperty, object defaultValue = null)
        {
            foreach (PropertyInfo prop in obj.GetType().GetProperties())
            {
                if ((prop.CanRead) && (prop.Name.ToLower() == nmProperty.ToLower()))
                {
                    return prop.GetValue(obj, null);
                }

            }

            return defaultValue;

        }

        /// <summary>
        /// Trims, in place, every public string property that can be both read and written. Null
        /// and empty values are left alone, and other property types are skipped.
        /// </summary>
        public static void Trimzator<T>(T obj)
        {
            foreach (PropertyInfo prop in obj.GetType().GetProperties())
            {
                if ((prop.CanRead) && (prop.CanWrite) && (prop.PropertyType.FullName == typeof(string).ToString()))
                {
                    string valor = (string)prop.GetValue(obj, null);
                    if (!string.IsNullOrEmpty(valor))
                    {
                        prop.SetValue(obj, valor.Trim(), null);
                    }
                }
            }

        }

        /// <summary>
        /// Uses the same filter as Trimzator and upper-cases with the current culture's rules.
        /// </summary>
        public static void TransformaUpperCase<T>(T obj)
        {
            foreach (PropertyInfo prop in obj.GetType().GetProperties())
            {
                if ((prop.CanRead) && (prop.CanWrite) && (prop.PropertyType.FullName == typeof(string).ToString()))
                {
                    string valor = (string)prop.GetValue(obj, null);
                    if (!string.IsNullOrEmpty(valor))
                    {
                        prop.SetValue(obj, valor.ToUpper(), null);
                    }
                }
            }
        }

        /// <summary>
        /// Formats by digit count: 1133334444 gives "(11) 3333-4444" and 11933334444 gives "(11)
        /// 93333-4444". Any other length is returned as plain digits, and leading zeros are lost
        /// because the input is a number.
        /// </summary>
        public static string FormatarTelefone(long? numero)
        {
            if (numero == null)
            {
                return "";
            }
            if (numero.ToString().Length == 10)
            {
                return string.Format("{0:(##) ####-####}", numero);
            }
            else if (numero.ToString().Length == 11)
            {
                return string.Format("{0:(##) #####-####}", numero);
            }

            return numero.ToString();
        }

        /// <summary>
        /// Does the same code-page round trip as RemoveCaracteresEspeciais, but null or empty input
        /// gives "" and nothing else is removed.
        /// </summary>
        public static string RemoverAcentos(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }

            byte[] bytes = Encoding.GetEncoding("iso-8859-8").GetBytes(input);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Fits the image into a Width x Height box and never enlarges it, since the scale is
        /// capped at 1. With needToFill false the whole image fits and the bitmap is just the
        /// scaled size, so 400x200 into 100x100 gives 100x50. With needToFill true the larger scale
        /// is used and the image is centred, cropping any overflow or padding a small image.
        /// </summary>
        public static Image FixedSize(Image image, int Width, int Height, bool needToFill)
        {
            int sourceWidth = image.Width;
            int sourceHeight = image.Height;
            int sourceX = 0;
            int sourceY = 0;
            double destX = 0;
            double destY = 0;

            double nScale = 0;
            double nScaleW = 0;
            double nScaleH = 0;

            nScaleW = ((double)Width / (double)sourceWidth);
            nScaleH = ((double)Height / (double)sourceHeight);
            if (!needToFill)
            {
                nScale = Math.Min(nScaleH, nScaleW);
            }
            else
            {
                nScale = Math.Max(nScaleH, nScaleW);
                // These offsets centre the image, and a negative offset means cropping. For
                // 400x200 into 100x100 the scale is 0.5 and the image is drawn 200x100 at x -50,
                // so the 100x100 bitmap keeps the middle. A 50x50 image gets scale 1 and offsets
                // of 25, so it sits in the middle of a 100x100 bitmap.
                destY = (Height - sourceHeight * Math.Min(nScale, 1)) / 2;
                destX = (Width - sourceWidth * Math.Min(nScale, 1)) / 2;
            }

            if (nScale > 1)
                nScale = 1;

            int destWidth = (int)Math.Round(sourceWidth * nScale);
            int destHeight = (int)Math.Round(sourceHeight * nScale);

            Bitmap bmPhoto = null;
            try
            {
                // The bitmap size is the drawn size plus twice each offset, which equals Width x
                // Height in fill mode. A failure is rethrown with all the sizes in its message.
                bmPhoto = new Bitmap(destWidth + (int)Math.Round(2 * destX), destHeight + (int)Math.Round(2 * destY));
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("destWidth:{0}, destX:{1}, destHeight:{2}, desxtY:{3}, Width:{4}, Height:{5}",
                    destWidth, destX, destHeight, destY, Width, Height), ex);
            }
            // Only the Graphics is disposed; bmPhoto is returned, and the caller owns it and must
            // dispose it.
            using (Graphics grPhoto = Graphics.FromImage(bmPhoto))
            {
                grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                grPhoto.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                grPhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                Rectangle to = new Rectangle((int)Math.Round(destX), (int)Math.Round(destY), destWidth, destHeight);
                Rectangle from = new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight);
                grPhoto.DrawImage(image, to, from, System.Drawing.GraphicsUnit.Pixel);

                return bmPhoto;
            }
        }

        /// <summary>
        /// The decoded source image is disposed after scaling; the returned bitmap is separate and
        /// owned by the caller.
        /// </summary>
        public static System.Drawing.Image ScaleImage(Stream ms, Int32 maxWidth, Int32 maxHeight, bool keepRatio = false)
        {
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(ms))
                return ScaleImage(image, maxWidth,maxHeight, keepRatio);
        }

        /// <summary>
        /// With keepRatio, the image fits the box at the smaller scale, truncated, so 800x400 into
        /// 200x200 gives 200x100. Otherwise it is stretched to exactly maxWidth x maxHeight. Unlike
        /// FixedSize, this method can enlarge.
        /// </summary>
        public static System.Drawing.Image ScaleImage(System.Drawing.Image image, Int32 maxWidth, Int32 maxHeight, bool keepRatio = false)
        {
            double scaleW = (double) maxWidth / (double) image.Width;
            double scaleH = (double)maxHeight / (double)image.Height;
            double scale = Math.Min(scaleW, scaleH);

            Int32 newWidth = 0;
            Int32 newHeight = 0;

            if (keepRatio)
            {
                newWidth = (Int32)(image.Width * scale);
                newHeight = (Int32)(image.Height * scale);
            }
            else
            {
                newWidth = maxWidth;
                newHeight = maxHeight;
            }

            System.Drawing.Bitmap newImage = new System.Drawing.Bitmap(newWidth, newHeight);
            using (Graphics g = Graphics.FromImage(newImage))
            {
                g.Clear(Color.Transparent);
                g.DrawImage(image, 0, 0,newWidth, newHeight);
            }
            
            return newImage;
        }

        /// <summary>
        /// Salva em jpeg com qualidade de 0 a 100
        /// </summary>
        public static void Save(this Image img, string path, long quality)
        {
            // Always writes JPEG at the given quality, whatever the extension of path.
            var jpgEncoder = GetEncoder(ImageFormat.Jpeg);
            var myEncoder = System.Drawing.Imaging.Encoder.Quality;
            var myEncoderParameters = new EncoderParameters(1);
            var myEncoderParameter = new EncoderParameter(myEncoder, quality);
            myEncoderParameters.Param[0] = myEncoderParameter;

            img.Save(path, jpgEncoder, myEncoderParameters);
        }

        /// <summary>
        /// Returns the first codec whose FormatID equals the format's Guid, or null if none does.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageDecoders())
            {
                if (codec.FormatID == format.Guid)
                    return codec;
            }
            return null;
        }

        /// <summary>
        /// Takes the first value that is not null, empty or "unknown", checking HTTP_CLIENT_IP,
        /// then HTTP_X_FORWARDED_FOR, then REMOTE_ADDR. The forwarded value is returned whole, so
        /// it can hold a comma-separated chain of addresses.
        /// </summary>
        public static string IP()
        {
            HttpContext context = HttpContext.Current;
            string ip = null;

            if(context.Request.ServerVariables["HTTP_CLIENT_IP"] != null)
            {
                ip = context.Request.ServerVariables["HTTP_CLIENT_IP"];
            }

            if ((ip == null) || (ip.Length == 0) || (ip == "unknown"))
            {
                if (context.Request.ServerVariables["HTTP_X_FORWARDED_FOR"] != null)
                    ip = context.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            }

            if ((ip == null) || (ip.Length == 0) || (ip == "unknown"))
            {
                if (context.Request.ServerVariables["REMOTE_ADDR"] != null)
                    ip = context.Request.ServerVariables["REMOTE_ADDR"];
            }


            foreach (var x in System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList)
            {
                if ((x.ToString() == null) && (x.ToString().Length == 0) && (x.ToString() == "127.0.0.1") && 
                    (x.ToString().Contains(":")) && (x.ToString().Contains("10.0.")) && (x.ToString().Contains("192.168.")))
                {
                    return x.ToString();
                }
            }

            return ip;
        }

        /// <summary>
        /// Retorna a lista com a regra de promoção e os parametros
        /// </summary>
        public static List<regrasPromocao> getRegrasPromocao(string formula)
        {
            // Turns a formula of rules such as "#DESC[10,20]#FRETE[5]" into one regrasPromocao per
            // rule. That example gives siglaRegra "DESC" with parameters "10" and "20", and
            // siglaRegra "FRETE" with "5".
            List<regrasPromocao> retornar = new List<regrasPromocao>();

            //Separar as regras
            Regex regras = new Regex(@"\#(.*?)\]", RegexOptions.IgnoreCase);
            // The lazy pattern matches from each '#' to the nearest ']', and text outside such
            // spans is ignored. Each match needs a '[' for the siglaRegra Substring: without one,
            // IndexOf gives -1 and Substring throws.
            var resultado = regras.Matches(formula);
            if ((resultado != null) && (resultado.Count > 0))
            {
                for(int i = 0; i < resultado.Count; i++)
                    retornar.Add(new regrasPromocao() { regraCompleta = resultado[i].Value, listaParametros = new List<string>(), siglaRegra = resultado[i].Value.Substring(1, resultado[i].Value.IndexOf('[') - 1) });
            }

            //Recuperar os parametros das regras
            foreach (regrasPromocao item in retornar)
            {
                Regex parametros = new Regex(@"(?<=\[)(.*?)(?=\])", RegexOptions.IgnoreCase);
                resultado = parametros.Matches(item.regraCompleta);

                // Parameters are read only when the rule has exactly one bracketed group. Empty
                // entries are dropped, so "#X[1,,2]" gives "1" and "2" and "#X[]" gives none;
                // entries are not trimmed.
                if ((resultado != null) && (resultado.Count == 1))
                {
                    string[] aux = resultado[0].Value.Split(',');
                    if ((aux != null) && (aux.Length > 0))
                    {
                        for(int i = 0; i < aux.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(aux[i]))
                            { 
                                item.listaParametros.Add(aux[i]);
                            }
                        }
                    }
                }
            }

            return retornar;
        }
    }

    /// <summary>
    /// Holds one parsed rule: regraCompleta is the matched text including '#' and ']', siglaRegra
    /// is the part before '[', and listaParametros holds the comma-separated values.
    /// </summary>
    public class regrasPromocao
    {
        public string regraCompleta { get; set; }
        public string siglaRegra { get; set; }
        public List<string> listaParametros { get; set; }
    }
}
