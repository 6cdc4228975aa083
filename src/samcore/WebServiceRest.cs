/*
 * Sends JSON HTTP calls for the synchronisation and keeps each call's outcome in the object's
 * properties rather than returning it. Every call first resets those properties and then sends.
 * Whenever a response exists, whether success or HTTP error, it reads the whole body into a string
 * and closes the response. Building the headers for a token system makes its own call through the
 * same object, which replaces the results of any earlier call, so those must be read before the
 * next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>REST client the synchronisation sends with: one call at a time, its reply kept in the members.</summary>
    public interface IWebServiceRest
    {
        /// <summary>
        /// Its body has already been read into m_str_bodyResponse and the response closed by the
        /// time the call returns.
        /// </summary>
        HttpWebResponse m_hwr_response { get; }
        WebExceptionStatus m_wes_status { get; }
        string m_str_mensaje { get; }
        string m_str_bodyResponse { get; }
        /// <summary>
        /// GetResponse throws for 4xx and 5xx statuses, so those leave this false while their body
        /// is still read.
        /// </summary>
        bool m_bol_consumoExitoso { get; }

        /// <summary>Authenticates against the system by its id_tipoAutenticacion (1 Basic with usuario/clave;
        /// 2 token: POST {usuario, clave} to urlAutenticacion, reply "token" or "access_token" sent as Bearer) and
        /// returns the headers to send with every call; empty when it failed.</summary>
        IDictionary<string, string> f_dic_obtenerHeadersAutenticacion(syn_sistemaIntegrar p_obj_sistema, out string p_str_metodoHttp);

        void f_consumirServicio(string p_str_metodo, string p_str_url, string p_str_body, IDictionary<string, string> p_dic_headers);
    }

    public static class FabricaWebService
    {
        public static IWebServiceRest f_obtenerWebServiceRest()
        {
            return new WebServiceRest();
        }
    }

    public class WebServiceRest : IWebServiceRest
    {
        public HttpWebResponse m_hwr_response { get; private set; }
        public WebExceptionStatus m_wes_status { get; private set; }
        public string m_str_mensaje { get; private set; }
        public string m_str_bodyResponse { get; private set; }
        public bool m_bol_consumoExitoso { get; private set; }

        public IDictionary<string, string> f_dic_obtenerHeadersAutenticacion(syn_sistemaIntegrar p_obj_sistema, out string p_str_metodoHttp)
        {
            var l_dic_headers = new Dictionary<string, string>();
            // Stays "" for Basic and for any unknown type id; an unknown type also gets no
            // headers.
            p_str_metodoHttp = "";
            switch (p_obj_sistema.a_int_id_tipoAutenticacion)
            {
                case 1:
                    // Base64 of the UTF-8 text "usuario:clave": usuario a and clave b give "Basic
                    // YTpi".
                    l_dic_headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(p_obj_sistema.a_str_usuario + ":" + p_obj_sistema.a_str_clave));
                    break;
                case 2:
                    p_str_metodoHttp = "POST";
                    var l_job_credenciales = new JObject { { "usuario", p_obj_sistema.a_str_usuario }, { "clave", p_obj_sistema.a_str_clave } };
                    // Sent with no extra headers; the properties now hold this token call's
                    // outcome.
                    f_consumirServicio(p_str_metodoHttp, p_obj_sistema.a_str_urlAutenticacion, l_job_credenciales.ToString(), null);
                    if (m_bol_consumoExitoso)
                    {
                        // A body that is not a JSON object makes JObject.Parse throw out of this
                        // method.
                        JObject l_job_respuesta = JObject.Parse(m_str_bodyResponse);
                        // "token" is preferred when both are present.
                        string l_str_token = (string)(l_job_respuesta["token"] ?? l_job_respuesta["access_token"]);
                        if (!string.IsNullOrEmpty(l_str_token))
                            l_dic_headers["Authorization"] = "Bearer " + l_str_token;
                    }
                    break;
            }
            return l_dic_headers;
        }

        public void f_consumirServicio(string p_str_metodo, string p_str_url, string p_str_body, IDictionary<string, string> p_dic_headers)
        {
            // Reset first so nothing from the previous call survives a failure of this one.
            m_hwr_response = null;
            m_wes_status = WebExceptionStatus.Success;
            m_str_mensaje = "";
            m_str_bodyResponse = "";
            m_bol_consumoExitoso = false;
            try
            {
                var l_req = (HttpWebRequest)WebRequest.Create(p_str_url);
                // A blank method becomes POST and any other is upper-cased, so "get" is treated as
                // GET below.
                l_req.Method = string.IsNullOrWhiteSpace(p_str_metodo) ? "POST" : p_str_metodo.ToUpperInvariant();
                l_req.ContentType = "application/json; charset=utf-8";
                l_req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                foreach (var l_header in p_dic_headers ?? new Dictionary<string, string>())
                {
                    // Accept, Content-Type and User-Agent must be set through the request's
                    // properties because HttpWebRequest rejects them in Headers. Accept-Encoding
                    // is dropped because automatic decompression sets it.
                    if (l_header.Key.Equals("Accept", StringComparison.OrdinalIgnoreCase)) l_req.Accept = l_header.Value;
                    else if (l_header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) l_req.ContentType = l_header.Value;
                    else if (l_header.Key.Equals("User-Agent", StringComparison.OrdinalIgnoreCase)) l_req.UserAgent = l_header.Value;
                    else if (!l_header.Key.Equals("Accept-Encoding", StringComparison.OrdinalIgnoreCase)) l_req.Headers[l_header.Key] = l_header.Value;
                }
                // HttpWebRequest refuses a body on GET, so a GET or an empty body writes nothing.
                if (l_req.Method != "GET" && !string.IsNullOrEmpty(p_str_body))
                {
                    byte[] l_arr_datos = Encoding.UTF8.GetBytes(p_str_body);
                    using (Stream l_stm = l_req.GetRequestStream())
                        l_stm.Write(l_arr_datos, 0, l_arr_datos.Length);
                }
                m_hwr_response = (HttpWebResponse)l_req.GetResponse();
                m_bol_consumoExitoso = true;
            }
            catch (WebException l_exc)
            {
                m_wes_status = l_exc.Status;
                m_str_mensaje = l_exc.Message;
                // Response is present for an HTTP error status and null for failures such as
                // timeouts or unresolved names, which leave the body "".
                m_hwr_response = l_exc.Response as HttpWebResponse;
            }
            catch (Exception l_exc)
            {
                // Non-web failures, such as a malformed URL, have no response to read.
                m_wes_status = WebExceptionStatus.UnknownError;
                m_str_mensaje = l_exc.Message;
            }
            if (m_hwr_response != null)
            {
                using (var l_rdr = new StreamReader(m_hwr_response.GetResponseStream()))
                    m_str_bodyResponse = l_rdr.ReadToEnd();
                m_hwr_response.Close();
                // An exception message takes precedence; a successful call gets the status text,
                // e.g. "OK".
                if (m_str_mensaje == "") m_str_mensaje = m_hwr_response.StatusDescription;
            }
        }
    }
}
