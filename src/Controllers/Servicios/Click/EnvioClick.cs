/*
 * Sends confirmation messages to a remote REST service whose URLs and Basic credentials come from
 * app settings. s_envioConfirmacion reads identifiers from an incoming JSON request through
 * f_str_dato and builds one of three JSON bodies. It picks the matching endpoint and registers the
 * outgoing request with the usage-logging service. It then POSTs the body, decompressing a gzip
 * reply with ReadFullyStream and DecompressData, and records the status code and body against the
 * registered request. f_str_consultarCredencialesClick separately GETs the token URL with the same
 * credentials, retrying itself recursively when the call throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BRIVINEX;
using samcore;
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

namespace Controllers.Servicios.Click
{
    /// <summary>
    /// Tarea = clase asociada al servicio de Click de envio.
    /// </summary>
    public class EnvioClick: IEnvioClick
    {
        /// <summary>
        /// Set by the confirmation branch just before use; it is both the POST target and part of
        /// the text registered with the usage log.
        /// </summary>
        private String m_str_endPoint { get; set; }
        private String m_str_usuarioRest { get; set; }
        public String m_str_mensaje { get; set; }

        public EnvioClick()
        {
            // Produces the "user:password" pair later Base64-encoded for the Basic header; a
            // missing setting concatenates as empty, so with neither setting present the value is
            // just ":".
            m_str_usuarioRest = ConfigurationManager.AppSettings["userClick"] + ":" + ConfigurationManager.AppSettings["passwordClick"];
        }

        /// <summary>
        /// Selects which of four JSON paths f_str_dato reads from the request: Task.CallID,
        /// Task.Number, Attachment.FileName or Attachment.ExternalKey_SO.
        /// </summary>
        private enum m_enu_datosConfirma
        {
            /// <summary>
            /// ID de llamada.
            /// </summary>
            DAT_CALLID,
            /// <summary>
            /// Numero.
            /// </summary>
            DAT_NUMBER,
            /// <summary>
            /// Archivo.
            /// </summary>
            DAT_FILE,
            /// <summary>
            /// URL del Service Order.
            /// </summary>
            DAT_URLSO
        }

        /// <summary>
        /// Consultar un dato.
        /// </summary>
        private String f_str_dato(m_enu_datosConfirma enuDato, String strPeticion)
        {
            String strDato = "";
            // The request is parsed again on every call, so building one confirmation body parses
            // it twice. Text that is not valid JSON throws here.
            JObject objDatos = JObject.Parse(strPeticion);

            switch (enuDato)
            {
                case m_enu_datosConfirma.DAT_CALLID:
                    // If the request has no Task object or no CallID inside it, SelectToken
                    // returns null and the chained call throws. The bodies are built before the
                    // try block, so that exception reaches the caller of s_envioConfirmacion.
                    strDato = objDatos.SelectToken("Task").SelectToken("CallID").ToString();
                break;

                case m_enu_datosConfirma.DAT_NUMBER:
                    strDato = objDatos.SelectToken("Task").SelectToken("Number").ToString();
                break;

                case m_enu_datosConfirma.DAT_FILE:
                    strDato = objDatos.SelectToken("Attachment").SelectToken("FileName").ToString();
                break;

                case m_enu_datosConfirma.DAT_URLSO:
                    strDato = objDatos.SelectToken("Attachment").SelectToken("ExternalKey_SO").ToString();
                break;
            }

            return strDato;
        }

        /// <summary>
        /// Enviar la confirmación.
        /// </summary>
        public void s_envioConfirmacion(m_tipoConfirmacion p_tipo, String p_strPeticion)
        {
            String strMensaje = "";
            String strPost = "";

            // CONF_SERVICIO and CONF_COMPLETO post the same Task update to the same endpoint, and
            // CONF_COMPLETO only adds "CompletedImages": true. Any other value leaves strPost
            // empty.
            if (p_tipo == m_tipoConfirmacion.CONF_SERVICIO)
            {
                // JsonConvert.ToString quotes and escapes each extracted value, so a CallID of
                // ab"c is written as "ab\"c" and cannot break the hand-built JSON.
                strPost =
                    "{\"Task\": {" +
                    "\"@Update\": true," +
                    "\"@objectType\": \"Task\"," +
                    "\"CallID\": " + JsonConvert.ToString(f_str_dato(m_enu_datosConfirma.DAT_CALLID, p_strPeticion)) + "," +
                    "\"Number\": " + JsonConvert.ToString(f_str_dato(m_enu_datosConfirma.DAT_NUMBER, p_strPeticion)) + "," +
                    "\"Integrated\": true" +
                    "}," +
                    "\"TaskRequestedProperties\":[\"CallID\",\"Number\"]," +
                    "\"ReturnSchedulingError\": true" +
                    "}";

                m_str_endPoint = ConfigurationManager.AppSettings["urlConfirmaServicioClick"];
            }

            else if (p_tipo == m_tipoConfirmacion.CONF_IMAGEN)
            {
                // Posts a one-operation batch that creates or updates an Attachment identified by
                // the service-order key and file name. "Key": -1 is sent as a literal.
                strPost =
                    "{\"Operations\": [" +
                    "{" +
                    "\"Action\": \"Update\"," +
                    "\"Object\":" +
                    "{" +
                    "\"@objectType\": \"Attachment\"," +
                    "\"@createOrUpdate\": true," +
                    "\"Key\": -1," 
                    + "\"ExternalKey_SO\": " + JsonConvert.ToString(f_str_dato(m_enu_datosConfirma.DAT_URLSO, p_strPeticion)) + ", " +
                    "\"FileName\": " + JsonConvert.ToString(f_str_dato(m_enu_datosConfirma.DAT_FILE, p_strPeticion)) + "," +
                    "\"Integrated\": true" +
                    "}" +
                    "}" +
                    "]," +
                    "\"OneTransaction\": true," +
                    "\"ContinueOnError\": true" +
                    "}";

                m_str_endPoint = ConfigurationManager.AppSettings["urlConfirmaArchivoClick"];
            }

            else if (p_tipo == m_tipoConfirmacion.CONF_COMPLETO)
            {
                strPost =
                    "{\"Task\": {" +
                    "\"@Update\": true," +
                    "\"@objectType\": \"Task\"," +
                    "\"CallID\": " + JsonConvert.ToString(f_str_dato(m_enu_datosConfirma.DAT_CALLID, p_strPeticion)) + "," +
                    "\"Number\": " + JsonConvert.ToString(f_str_dato(m_enu_datosConfirma.DAT_NUMBER, p_strPeticion)) + "," +
                    "\"Integrated\": true," +
                    "\"CompletedImages\": true" +
                    "}," +
                    "\"TaskRequestedProperties\":[\"CallID\",\"Number\"]," +
                    "\"ReturnSchedulingError\": true" +
                    "}";

                m_str_endPoint = ConfigurationManager.AppSettings["urlConfirmaServicioClick"];
            }

            if (strMensaje == "")
            {
                Boolean bitResultado = false;
                int? intCodigoRespuesta = null;

                // Se registra la peticion.
                IUtilizacionServicios uti = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
                // The request is logged before it is sent. The returned id is what the final call
                // uses to attach the outcome, so the two calls must stay paired around the HTTP
                // exchange.
                int intIdPeticion = uti.f_int_registrarPeticion(new Controllers.Seguridad.Usuario().m_int_idUsuario, "[" + Miscelanea.MiscelaneaWS.f_str_getUserIP() + "] [" + m_str_endPoint + "]", "ClickSoftware", "s_envioConfirmacion", strPost);

                String strResponseFromServer = string.Empty;
                // Se utiliza el protocolo utilizado por AWS.
                byte[] data = Encoding.UTF8.GetBytes(strPost);
                // This sets the protocol for every later ServicePointManager connection in the
                // process, not only this request. It must run before the request connects.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                WebRequest request = WebRequest.Create(m_str_endPoint);
                request.ContentType = "application/json; charset=utf-8";
                request.Method = "POST";
                // The length is the UTF-8 byte count, which matches what the StreamWriter writes,
                // because its default encoding is UTF-8 without a byte-order mark. Non-ASCII
                // characters count as several bytes.
                request.ContentLength = data.Length;
                // For credentials "u:p" the header is "Basic dTpw". The bytes come from
                // Encoding.Default, not UTF-8.
                request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(m_str_usuarioRest)));
                request.Headers.Add("Accept-Encoding", "gzip, deflate");
                request.UseDefaultCredentials = false;

                try
                {
                    using (var oStreamWriter = new StreamWriter(request.GetRequestStream()))
                    {
                        oStreamWriter.Write(strPost);
                        oStreamWriter.Flush();
                        oStreamWriter.Close();
                    }

                    using (WebResponse response = request.GetResponse())
                    {
                        using (Stream resStream = response.GetResponseStream())
                        {
                            if (resStream != null)
                            { 
                                // A successful body sent gzip-compressed (Content-Encoding: gzip, as
                                // asked in the Accept-Encoding header) goes through GZip
                                // decompression before it is read as text; any other is read as is.
                                using (MemoryStream ms = new MemoryStream(response.Headers["Content-Encoding"] == "gzip" ? DecompressData(ReadFullyStream(resStream)) : ReadFullyStream(resStream)))
                                {
                                    using (StreamReader streamReader = new StreamReader(ms))
                                    {
                                        strResponseFromServer = streamReader.ReadToEnd();
                                    }
                                }
                            }

                            // The status is read after the body, from the same response. On this
                            // path it is a success code, because HttpWebRequest throws
                            // WebException for error statuses.
                            intCodigoRespuesta = (int?)((HttpWebResponse)response)?.StatusCode;
                        }
                    }

                    // Reached only when sending and reading both completed without an exception.
                    // It is the success flag passed to the usage log.
                    bitResultado = true;
                }
                catch (WebException webException)
                {
                    // A WebException without a Response, such as a connection or DNS failure,
                    // leaves the body empty and the status null.
                    if (webException.Response != null)
                    {
                        using HttpWebResponse errorResponse = (HttpWebResponse)webException.Response;
                        // The error body is read as plain text, without the gzip check applied to
                        // successful responses.
                        strResponseFromServer = new StreamReader(errorResponse?.GetResponseStream()).ReadToEnd();
                        intCodigoRespuesta = (int?)errorResponse.StatusCode;
                    }
                }
                catch (Exception ex)
                {
                    // Non-web failures have no status code, so only this prefixed message is
                    // logged.
                    strResponseFromServer = "Error en SAMM: " + ex.Message;
                }

                // The outcome is logged as one string, for example "StatusCode:200 | Body:{...}".
                // A null status interpolates as empty, giving "StatusCode: | Body:Error en SAMM:
                // ...".
                uti.s_marcarRespuestaPeticion(intIdPeticion, bitResultado, $"StatusCode:{intCodigoRespuesta} | Body:{strResponseFromServer}", false, Global.g_int_idPeticion.ToString());
            }
        }

        /// <summary>
        /// Método para leer totalmente el stream.
        /// </summary>
        /// <returns>Bytes del stream.</returns>
        public static byte[] ReadFullyStream(Stream input)
        {
            // Reads in 16 KB chunks until Read returns 0, so a 40,000-byte body takes at least
            // three reads. An empty stream yields an empty array.
            byte[] buffer = new byte[16384];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Método para descomprimir datos en GZip.
        /// </summary>
        /// <returns>Bytes descomprimidos.</returns>
        public static byte[] DecompressData(byte[] data)
        {
            using (MemoryStream compressedStream = new MemoryStream(data))
            {
                // Input that is not valid gzip makes GZipStream throw InvalidDataException during
                // CopyTo. In s_envioConfirmacion that exception is caught by the general handler.
                using (var zipStream = new System.IO.Compression.GZipStream(compressedStream, System.IO.Compression.CompressionMode.Decompress))
                {
                    using (MemoryStream resultStream = new MemoryStream())
                    {
                        zipStream.CopyTo(resultStream);
                        return resultStream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Consulta las credenciales del token que se encuentran en el Web service.
        /// </summary>       
        /// <param name="p_int_contador">Número de intentos realizados.</param>
        /// <param name="p_str_credencialesClick">Credenciales obtenidas del servicio.</param>
        /// <returns>Retorna el mensaje de error que pudo haber ocurrido.</returns>
        private String f_str_consultarCredencialesClick(int p_int_contador, ref String p_str_credencialesClick)
        {
            String t_str_mensaje = "";
            try
            {
                String t_str_urlTokenClick = ConfigurationManager.AppSettings["urlTokenClick"];
                String t_str_tokenClick = ConfigurationManager.AppSettings["userClick"];
                String t_str_llaveClick = ConfigurationManager.AppSettings["passwordClick"];


                // Missing settings return this message straight away. The check runs before any
                // exception can occur, so the retry path is not taken.
                if (string.IsNullOrEmpty(t_str_urlTokenClick) || string.IsNullOrEmpty(t_str_tokenClick) || string.IsNullOrEmpty(t_str_llaveClick))
                {
                    return "Las credenciales del token para el AWS son vacias o null";
                }
                // Realizar una llamada al token.                
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(t_str_urlTokenClick);
                String t_str_credenciales = t_str_tokenClick + ":" + t_str_llaveClick;
                t_str_credenciales = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(t_str_credenciales));
                // Uses the same "user:password" Basic scheme as the confirmation POST, built here
                // from the settings rather than from m_str_usuarioRest.
                request.Headers["Authorization"] = "Basic " + t_str_credenciales;
                // Like s_envioConfirmacion, this changes the protocol for the whole process. It happens
                // before GetResponse, so it applies to this token call.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                StreamReader strRead = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);
                Stream resStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(resStream);
                // The raw token response body is handed back through the ref parameter. On success
                // the method returns an empty message.
                p_str_credencialesClick = reader.ReadToEnd();
                reader.Close();
                resStream.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                // Each failure retries with the counter incremented. Starting at 0, calls run with
                // counts 0, 1, 2 and 3, so there are four attempts before the fourth failure
                // returns the last exception's message.
                p_int_contador++;
                if (p_int_contador <= 3)
                {
                    t_str_mensaje = f_str_consultarCredencialesClick(p_int_contador, ref p_str_credencialesClick);
                }
                else
                {
                    t_str_mensaje = "Error f_str_consultarCredencialesClick: " + ex.Message;
                }
            }

            return t_str_mensaje;
        }
    }
}
