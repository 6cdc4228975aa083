/*
 * Page that downloads a stored file from a link carrying "id" and "t" query values. It calls the
 * site's own archivoAWS API, with the base URL read from the urlAPI setting. The API answers with
 * JSON holding a URL-encoded local path, or else f_str_rutaLocalArchivo returns an "error|" text
 * it has already written to the page. A path with an extension is streamed to the browser as an
 * attachment, the temporary file is deleted, and a script closes the window. Any other answer, or
 * an exception, is shown in ErrorMessageId.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace BRIVINEX.View
{
    public partial class DescargarArchivo : System.Web.UI.Page
    {
        /// <summary>
        /// Page_Load
        /// Método que presenta los datos de un formulario.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Clears the message so each load starts without leftover text.
            ErrorMessageId.InnerText = "";
            s_solicitarArchivo();
        }

        private void s_solicitarArchivo()
        {
            string l_str_archivo = string.Empty;
            // Se obtienen los valores que vienen el en link
            try
            {
                // The values are URL-encoded again so that characters such as '+', '/' and '='
                // from the encrypted values survive being placed into the API URL.
                string l_str_idArchivo = HttpUtility.UrlEncode(Request.QueryString["id"]);
                string l_str_token = HttpUtility.UrlEncode(Request.QueryString["t"]);

                // Se usa el WS que consume el WS de AWS para traer la url del archivo de S3
                l_str_archivo = f_str_rutaLocalArchivo(l_str_idArchivo, l_str_token);

                // f_str_rutaLocalArchivo has already written this error to the page, so nothing
                // else is done.
                if (l_str_archivo.StartsWith("error|")) return;

                // Para el caso en el que no hay por alguna razon url
                JObject l_jobject_datos = Newtonsoft.Json.Linq.JObject.Parse(l_str_archivo);
                if (l_jobject_datos["url"] != null)
                {
                    // el token como los caracteres / = + se cambian de forma que se pueda pasar por URL
                    // Por esto se tiene que volver a decodificar
                    string l_str_urlArchivo = HttpUtility.UrlDecode(l_jobject_datos["url"].ToString());

                    // Hay 2 tipos de ruta por como se arma en mono y en windows el path del archivo
                    string[] l_str_archivoDatos = l_str_urlArchivo.Split('.');
                    // A dot is required anywhere in the path. For example, "C:\temp\abc" splits
                    // into one part and the raw answer is shown instead.
                    if (l_str_archivoDatos.Length >= 2)
                    {
                        // Arma nombre con el ultimo punto para pasar la extension del archivo.
                        string l_str_nombreArchivo = Path.GetFileName(l_str_urlArchivo);

                        HttpContext.Current.Response.Clear();
                        HttpContext.Current.Response.ContentType = MimeMapping.GetMimeMapping(l_str_nombreArchivo);
                        HttpContext.Current.Response.AppendHeader("Content-Disposition", "attachment; filename=" + l_str_nombreArchivo);
                        // Flush pushes the file to the client before the Delete below.
                        // SuppressContent and CompleteRequest keep the page's own markup out of
                        // the download.
                        HttpContext.Current.Response.TransmitFile(l_str_urlArchivo);
                        HttpContext.Current.Response.Flush();
                        HttpContext.Current.Response.SuppressContent = true;
                        HttpContext.Current.ApplicationInstance.CompleteRequest();
                        System.IO.File.Delete(l_str_urlArchivo);
                        ErrorMessageId.InnerText = "¡Descarga Exitosa!";
                        System.Web.UI.ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "closewindows", "window.close();", false);
                    }
                    else
                    {
                        ErrorMessageId.InnerText = l_str_archivo;
                    }
                }
                else
                {
                    ErrorMessageId.InnerText = l_str_archivo;
                }

            }
            catch (Exception ex)
            {
                // Shows the message, the stack trace and whatever answer arrived, which helps tell
                // an API failure from a parsing failure.
                ErrorMessageId.InnerText = ex.Message + "|" + ex.StackTrace + "|" + l_str_archivo;
            }
        }


        // Servicio que trae el archivo de AWS a un directorio local
        private string f_str_rutaLocalArchivo(string idArchivo, string token)
        {
            string l_str_responseTexto;
            try
            {
                // Placeholders are {0} base URL, {1} id and {2} token. The base is trimmed of
                // trailing '/' so the path never starts with a doubled slash.
                string Url = "{0}/api/cli/archivoAWS?id={1}&t={2}";

                // La url base es la del sitio en la configuración (urlAPI), no la del encabezado Host de la petición
                string l_str_url = String.Format(Url,
                    System.Web.Configuration.WebConfigurationManager.AppSettings["urlAPI"].TrimEnd('/'), idArchivo, token);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(l_str_url);

                using (HttpWebResponse objResponse = (HttpWebResponse)request.GetResponse())
                {
                    // An unknown charset name makes GetEncoding throw, and the general catch below
                    // handles it.
                    Encoding encoding = Encoding.GetEncoding(objResponse.CharacterSet);
                    using (var stream = objResponse.GetResponseStream())
                    using (var reader = new StreamReader(stream, encoding))

                        return reader.ReadToEnd();

                }
            }
            catch (WebException webException)
            {
                // Error statuses raise a WebException. When the server sent a response, its body
                // is read into the message so the API's own error text is kept.
                if (webException.Response != null)
                {
                    var reader = new StreamReader(webException.Response.GetResponseStream());
                    string bodyResponse = reader.ReadToEnd();
                    webException.Response.Close();
                    string message = $"mensaje: { webException.Message}; statusCode: {webException.Status.ToString()}; bodyResponse: {bodyResponse}";

                    l_str_responseTexto = "Fallo al consumir el WS de Reporte ArchivoAWS|" + message;
                }
                else
                {
                    l_str_responseTexto = "Fallo al consumir el WS de Reporte ArchivoAWS|" + webException.Message;
                }
            }
            catch (Exception ex)
            {
                l_str_responseTexto = "f_str_rutaLocalArchivo: " + ex.Message;
            }

            // Escribe en pantalla el error
            ErrorMessageId.InnerText = l_str_responseTexto;
            // Only failures reach this line, because success returns inside the using. The
            // "error|" prefix is what s_solicitarArchivo checks for.
            return "error|" + l_str_responseTexto;
        }

    }
}
