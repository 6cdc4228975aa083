/*
 * Sends application data to an external integrated system over REST and reacts to its answer.
 * f_str_armarJSON turns a DataSet into a JSON body, optionally wrapped by the integration point's
 * mask, and f_enviarInformacion posts it with authentication headers read from the token cached in
 * m_obj_sistemaIntegrar. When that token is missing, unreadable or rejected with 401/403,
 * f_autenticar refreshes it first. Every request and response is appended to a daily log file.
 * f_manejarRespuestaEstadoDocumento moves the related document to the status configured for
 * success or failure, and derived classes can override the virtual hooks.
 */
using capadatos.samm_datos;
using Controllers.Miscelanea;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using samcore;
using samm_logica;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;

namespace Controllers.Clientes
{
    /// <summary>
    /// Each instance holds the state of one send to one endpoint in public properties: user,
    /// eid/uid, target URL, HTTP method and document id.
    /// </summary>
    public abstract class SistemaIntegrar
    {
        /// <summary>
        /// Configuracion del sistema de integracion
        /// </summary>
        public syn_sistemaIntegrar m_obj_sistemaIntegrar { get; set; }
        public int m_int_idUsuario { get; set; }
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }
        public string m_str_usuario { get; set; }
        public string m_str_clave { get; set; }
        public string m_str_urlConsumir { get; set; }
        public string m_str_metodo { get; set; }

        /// <summary>
        /// Passed as the result note when f_manejarRespuestaEstadoDocumento changes the document
        /// status; nothing in this class sets it, so callers must fill it first.
        /// </summary>
        public string m_str_resultadoEnvioDatos { get; set; }
        /// <summary>
        /// Id of the document whose status f_manejarRespuestaEstadoDocumento loads and changes.
        /// </summary>
        public int m_int_idObjetoSAMM { get; set; }
        /// <summary>
        /// Selects the syn_puntoIntegracion row whose mascaraJSON wraps the body; only the
        /// eight-argument constructor sets it, so otherwise it stays 0.
        /// </summary>
        public int m_int_idPuntoIntegracion { get; set; }

        /// <summary>
        /// Performs the HTTP calls and exposes the last response, general status, message and body;
        /// only the two constructors taking a syn_sistemaIntegrar create it.
        /// </summary>
        public IWebServiceRest m_webService { get; set; }

        private ConsultaBD a_consultaDB { get; }

        /// <summary>
        /// Leaves the configuration and web service unset; a caller must assign them before sending
        /// or authenticating.
        /// </summary>
        public SistemaIntegrar()
        {
            a_consultaDB = new ConsultaBD();
        }

        /// <summary>
        /// Stores credentials and URL but neither m_obj_sistemaIntegrar nor m_webService, both of
        /// which the send and authentication paths use directly.
        /// </summary>
        public SistemaIntegrar(int p_int_idUsuario, string p_str_eid, string p_str_uid, string p_str_usuario, string p_str_clave, string p_str_urlConsumir, int p_int_idObjetoSAMM)
        {
            this.m_int_idUsuario = p_int_idUsuario;
            this.m_str_eid = p_str_eid;
            this.m_str_uid = p_str_uid;
            this.m_str_usuario = p_str_usuario;
            this.m_str_clave = p_str_clave;
            this.m_str_urlConsumir = p_str_urlConsumir;
            this.m_int_idObjetoSAMM = p_int_idObjetoSAMM;            

            a_consultaDB = new ConsultaBD();
        }

        /// <summary>
        /// Builds a sender with its web service; m_int_idPuntoIntegracion stays 0, so the mask
        /// lookup searches for id=0.
        /// </summary>
        public SistemaIntegrar(syn_sistemaIntegrar p_obj_sistemaIntegrar, int p_int_idUsuario, string p_str_eid,
            string p_str_uid, string p_str_urlConsumir, int p_int_idObjetoSAMM, string p_str_metodo)
        {
            this.m_obj_sistemaIntegrar = p_obj_sistemaIntegrar;
            this.m_int_idUsuario = p_int_idUsuario;
            this.m_str_eid = p_str_eid;
            this.m_str_uid = p_str_uid;
            this.m_str_urlConsumir = p_str_urlConsumir;
            this.m_int_idObjetoSAMM = p_int_idObjetoSAMM;
            this.m_str_metodo = p_str_metodo;
            this.m_webService = FabricaWebService.f_obtenerWebServiceRest();

            a_consultaDB = new ConsultaBD();
        }

        public SistemaIntegrar(syn_sistemaIntegrar p_obj_sistemaIntegrar, int p_int_idUsuario, string p_str_eid,
            string p_str_uid, string p_str_urlConsumir, int p_int_idObjetoSAMM, string p_str_metodo, int p_int_idPuntoIntegracion)
        {
            this.m_obj_sistemaIntegrar = p_obj_sistemaIntegrar;
            this.m_int_idUsuario = p_int_idUsuario;
            this.m_str_eid = p_str_eid;
            this.m_str_uid = p_str_uid;
            this.m_str_urlConsumir = p_str_urlConsumir;
            this.m_int_idObjetoSAMM = p_int_idObjetoSAMM;
            this.m_str_metodo = p_str_metodo;
            this.m_int_idPuntoIntegracion = p_int_idPuntoIntegracion;
            this.m_webService = FabricaWebService.f_obtenerWebServiceRest();

            a_consultaDB = new ConsultaBD();
        }

        /// <summary>
        /// Actualiza el Token para exponer los datos a traves del webService, 
        /// almacenado en el campo token de la tabla syn_sistemaIntegrar
        /// </summary>
        public virtual void f_autenticar()
        {
            // The web service performs the login and returns the headers to send with later
            // requests.
            var l_dic_headersAut = m_webService.f_dic_obtenerHeadersAutenticacion(m_obj_sistemaIntegrar, out var l_str_metodoHttp);
            // An empty result leaves the stored token untouched, so a failed login keeps the
            // previous value.
            if (l_dic_headersAut.Count > 0)
            {                
                // The header dictionary itself is cached as JSON, e.g. {"Authorization":"Bearer
                // x"}, and f_dic_armarHeadersAutenticacion later deserializes it back;
                // f_strActualizar persists it.
                m_obj_sistemaIntegrar.a_str_token = JsonConvert.SerializeObject(l_dic_headersAut);
                m_obj_sistemaIntegrar.f_strActualizar();
            }
        }

        /// <summary>
        /// Se envia un DataSet para exponer como JSON
        /// </summary>
        /// <param name="p_dts_datos"></param>
        public virtual void f_enviarInformacion(DataSet p_dts_datos)
        {
            f_enviarInformacion(f_str_armarJSON(p_dts_datos));
        }

        /// <summary>
        /// Se envia un string para exponer en JSON
        /// </summary>
        /// <param name="p_str_datos"></param>
        public void f_enviarInformacion(string p_str_datos)
        {
            f_enviarInformacion(p_str_datos, null);
        }

        /// <summary>
        /// Se envia un string para exponer en JSON
        /// </summary>
        /// <param name="p_str_datos"></param>
        public void f_enviarInformacion(string p_str_datos, IDictionary<string, string> p_dic_headers)
        {
            // May call f_autenticar when the cached token is blank or unreadable.
            IDictionary<string, string> l_dic_headers = this.f_dic_armarHeadersAutenticacion();

            if (p_dic_headers != null && p_dic_headers.Any())
            {
                foreach (var l_headerItem in p_dic_headers)
                {
                    // Authentication headers take priority: a caller header with the same key is
                    // ignored.
                    if (!l_dic_headers.ContainsKey(l_headerItem.Key))
                        l_dic_headers.Add(l_headerItem);
                }
            }

            // Only header names are logged, not their values, and newlines are stripped from the
            // body so it stays on one log line.
            var l_str_logEnvio = $"URL: {m_str_urlConsumir}{Environment.NewLine}" +
                $"BodyRequest: {p_str_datos.Replace(Environment.NewLine, string.Empty)}{Environment.NewLine}" +
                $"Headers: {JsonConvert.SerializeObject(l_dic_headers.Keys)}";
            f_generarLog($"logEnvJSON_{this.m_obj_sistemaIntegrar.a_str_sistemaIntegrar_codigo}", l_str_logEnvio);

            m_webService.f_consumirServicio(m_str_metodo, m_str_urlConsumir, p_str_datos, l_dic_headers);

            // A 401 or 403 means the token was rejected. Clearing it in memory forces a fresh
            // login when the headers are rebuilt, and the request is then sent once more; a second
            // rejection is not retried. The null-conditional covers a call that produced no
            // response.
            if (m_webService.m_hwr_response?.StatusCode == HttpStatusCode.Unauthorized
                || m_webService.m_hwr_response?.StatusCode == HttpStatusCode.Forbidden)
            {
                m_obj_sistemaIntegrar.a_str_token = null;
                l_dic_headers= this.f_dic_armarHeadersAutenticacion();
                m_webService.f_consumirServicio(m_str_metodo, m_str_urlConsumir, p_str_datos, l_dic_headers);
            }

            // Describes only the last attempt, so after a retry the first response is not logged.
            var l_str_logRecepcion = $"Status: {(int?)m_webService.m_hwr_response?.StatusCode} - {m_webService.m_hwr_response?.StatusCode}{Environment.NewLine}" +
                $"GeneralStatus: {m_webService.m_wes_status}{Environment.NewLine}" +
                $"Message: {m_webService.m_str_mensaje}{Environment.NewLine}" +
                $"BodyResponse: {m_webService.m_str_bodyResponse}";
            f_generarLog($"logRespJSON_{this.m_obj_sistemaIntegrar.a_str_sistemaIntegrar_codigo}", l_str_logRecepcion);
        }

        /// <summary>
        /// Ordena un DataSet par convertirlo en JSON
        /// </summary>
        /// <param name="p_dts_datos"></param>
        /// <returns>JSON</returns>
        public string f_str_armarJSON(DataSet p_dts_datos)
        {
            // An empty DataSet yields an empty body, and the mask is not applied.
            if (p_dts_datos.Tables.Count == 0)
            {
                return string.Empty;
            }

            JArray l_jar_datos;
            JObject l_jso_datos;
            JObject l_jso_request = new JObject();

            // Table 0 is the main entity. It must have at least one row and a "tablaSamm" extended
            // property, otherwise the indexing or ToString throws, and only its first row is used.
            var l_dtb_datos = p_dts_datos.Tables[0];
            var l_str_nombreTablaPrinc = p_dts_datos.Tables[0].ExtendedProperties["tablaSamm"].ToString();

            // Carga elementos relacionados a las demas tablas
            foreach (DataColumn item in l_dtb_datos.Columns)
            {
                // Each column of the main row becomes a top-level property of the request.
                l_jso_request.Add(f_jpt_valorDato(item, l_dtb_datos.Rows[0]));
            }

            // Inicia arreglo para organizar los datos del dataset
            for (int i = 1; i < p_dts_datos.Tables.Count; i++)
            {
                l_jar_datos = new JArray();

                //Carga los detalles de la entidad
                foreach (DataRow dr in p_dts_datos.Tables[i].Rows)
                {
                    l_jso_datos = new JObject();
                    foreach (DataColumn item in p_dts_datos.Tables[i].Columns)
                    {
                        l_jso_datos.Add(f_jpt_valorDato(item, dr));
                    }
                    l_jar_datos.Add(l_jso_datos);
                }

                // A detail table with the same tablaSamm as the main table and exactly one row is
                // emitted as a single object instead of an array. For example, a table "cabecera"
                // with one row gives "cabecera": {...}, while two rows give "cabecera":
                // [{...},{...}]. Tables with another tag are always arrays, even when empty.
                if (l_str_nombreTablaPrinc == p_dts_datos.Tables[i].ExtendedProperties["tablaSamm"].ToString()
                    && l_jar_datos.Count == 1)
                {
                    l_jso_request.Add(p_dts_datos.Tables[i].TableName, l_jar_datos.First);
                }
                else
                {
                    l_jso_request.Add(p_dts_datos.Tables[i].TableName, l_jar_datos);
                }
            }

            return f_str_mascara(l_jso_request.ToString());
        }

        private string f_str_mascara(string p_str_json)
        {
            // Reads mascaraJSON for the current integration point; rows are joined by newlines and
            // columns by " ; ".
            var l_dtt_result = new ConsultaBD().f_dtt_datosXtabla("syn_puntoIntegracion", $"id={m_int_idPuntoIntegracion}", "mascaraJSON", m_str_eid);
            string l_str_json = string.Join(Environment.NewLine, l_dtt_result.Rows.OfType<DataRow>().Select(x => string.Join(" ; ", x.ItemArray)));
            // With a mask such as {"datos": JSON}, every occurrence of the text JSON is replaced
            // by the built body, giving {"datos": {...}}. With no row or an empty mask the body is
            // returned unchanged.
            if (l_str_json != "")
            {
                return l_str_json.Replace("JSON", p_str_json);
            }
            return p_str_json;
        }

        /// <summary>
        /// Metodo para manejar la respuesta del consumo de servicios del sistema integrado
        /// </summary>
        /// <param name="p_int_idPuntoIntegracion"></param>
        public virtual void f_manejarRespuesta(int p_int_idPuntoIntegracion)
        {
        }

        /// <summary>
        /// Busca la parametrizacion para cambiar el estado del documento de aplicacion
        /// </summary>
        /// <param name="p_int_idPuntoIntegracion">Id de la tabla syn_puntoIntegracion</param>
        /// <param name="p_bol_exitoso"></param>
        public void f_manejarRespuestaEstadoDocumento(int p_int_idPuntoIntegracion, bool p_bol_exitoso)
        {
            // idRolEstado 1 selects the status configured for success and 2 the one for failure;
            // only the first matching row is used, and with none the method does nothing.
            var l_dtt_resultado = this.a_consultaDB.f_dtt_datosXtabla("syn_puntoIntegracion_estadoTipoDocumento",
                $"id_puntoIntegracion = {p_int_idPuntoIntegracion} and idRolEstado = {(p_bol_exitoso ? 1 : 2)}",
                "id, id_estadoTipoDocumento", this.m_str_eid);

            if (l_dtt_resultado.Rows.Count > 0)
            {
                // Loads the document identified by m_int_idObjetoSAMM, with the current user.
                doc_documento l_doc = new doc_documento(this.m_int_idObjetoSAMM, this.m_int_idUsuario);

                int l_int_estadoTipoDoc = int.Parse(l_dtt_resultado.Rows[0]["id_estadoTipoDocumento"].ToString());

                // The configured status is applied only if it belongs to this document's type;
                // otherwise nothing changes.
                if (this.a_consultaDB.f_dtt_datosXtabla("doc_estadoTipoDocumento",
                    $"id = {l_int_estadoTipoDoc} and id_tipoDocumento = {l_doc.a_int_id_tipodocumento()}",
                    "id, estadoTipoDocumento", this.m_str_eid).Rows.Count > 0)
                {
                    Documento l_logDoc = new Documento();
                    // m_str_resultadoEnvioDatos travels with the status change, and an empty
                    // answer from f_str_cambiarEstadoDocumento means it succeeded.
                    String l_str_respuesta = l_logDoc.f_str_cambiarEstadoDocumento(ref l_doc,
                        l_int_estadoTipoDoc, this.m_str_eid, this.m_str_uid, this.m_int_idUsuario,
                        this.m_str_eid, this.m_str_eid, this.m_str_resultadoEnvioDatos, new DateTime(1900, 1, 1), true);
                    if (l_str_respuesta != "")
                    {
                        // Any other answer is raised prefixed with "error|", in the same
                        // pipe-separated style as the "ok|" responses.
                        throw new ApplicationException("error|" + l_str_respuesta);
                    }
                }
            }
        }

        public virtual void f_generarLog(string p_str_nombre, string p_str_contenido)
        {
            // There is one file per log name, day and user, and a date-and-time line heads each
            // entry.
            String l_str_fecha = DateTime.Now.ToString("yyyyMMdd");
            String l_str_hora = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " ==>";
            String l_str_nombArchLog = p_str_nombre + "_" + l_str_fecha + "_" + this.m_int_idUsuario.ToString() + ".txt";
            // The path is resolved under the web application root through HttpContext.Current, so
            // logging works only during a web request.
            String l_str_pathFile = HttpContext.Current.Server.MapPath("~/") + "plantillas\\logs\\Sincronizacion\\";

            //Obligatorio crear la carpeta
            DirectoryInfo l_dte_carpeta = new DirectoryInfo(l_str_pathFile);
            if (!l_dte_carpeta.Exists)
            {
                Directory.CreateDirectory(l_str_pathFile);
            }

            // AppendText creates the file on first use and adds to it afterwards; the using block
            // closes the file after each entry.
            using (StreamWriter w = File.AppendText(l_str_pathFile + l_str_nombArchLog))
            {
                w.WriteLine(l_str_hora + Environment.NewLine + p_str_contenido + Environment.NewLine);
            }
        }

        /// <summary>
        /// Converts one cell into a JSON property named after its column.
        /// </summary>
        public virtual JProperty f_jpt_valorDato(DataColumn p_dtc_dato, DataRow p_dtr_valor)
        {
            var l_str_valor = p_dtr_valor[p_dtc_dato.ColumnName].ToString();

            // Un valor nulo se envia como texto vacio, cualquiera sea el tipo de la columna.
            switch (p_dtr_valor.IsNull(p_dtc_dato.ColumnName) ? TypeCode.DBNull : Type.GetTypeCode(p_dtc_dato.DataType))
            {
                // Only Boolean, Double, Int64 and DateTime columns keep a JSON type; Int32,
                // Decimal and every other type fall to the default and are sent as strings. Typed
                // values round-trip through ToString and Parse with the current culture.
                case TypeCode.Boolean:
                    return new JProperty(p_dtc_dato.ColumnName, bool.Parse(l_str_valor));
                case TypeCode.Double:
                    return new JProperty(p_dtc_dato.ColumnName, double.Parse(l_str_valor));
                case TypeCode.Int64:
                    return new JProperty(p_dtc_dato.ColumnName, long.Parse(l_str_valor));
                case TypeCode.DateTime:
                    return new JProperty(p_dtc_dato.ColumnName, DateTime.Parse(l_str_valor));
                default:
                    return new JProperty(p_dtc_dato.ColumnName, l_str_valor);
            }
        }

        /// <summary>
        /// Builds one JSON object from the row at p_int_item; an out-of-range index yields an empty
        /// object.
        /// </summary>
        public virtual JObject f_job_armarObject(DataTable p_dtt_datos, int p_int_item = 0)
        {
            JObject l_jsb_object = new JObject();
            // Carga elementos relacionados a las demas tablas
            foreach (DataColumn item in p_dtt_datos.Columns)
            {
                if (p_dtt_datos.Rows.Count > p_int_item)
                {
                    l_jsb_object.Add(this.f_jpt_valorDato(item, p_dtt_datos.Rows[p_int_item]));
                }
            }
            return l_jsb_object;
        }

        /// <summary>
        /// A tipoAutenticacion of 0 or less means no authentication, and no headers are returned.
        /// </summary>
        private IDictionary<string,string> f_dic_armarHeadersAutenticacion(int p_int_intentos = 0)
        {
            if (this.m_obj_sistemaIntegrar.a_int_id_tipoAutenticacion > 0)
            {
                try
                {
                    if (String.IsNullOrWhiteSpace(this.m_obj_sistemaIntegrar.a_str_token))
                    {
                        // A blank token follows the same path as an unreadable one, through the
                        // catch below.
                        throw new Exception("Renovar autenticación");
                    }
                    return JsonConvert.DeserializeObject<Dictionary<string, string>>(m_obj_sistemaIntegrar.a_str_token);
                }
                catch (Exception)
                {
                    // There is one retry. With intentos 0 a failure calls f_autenticar and
                    // recurses with 1; if that also fails, the token is stored as empty and an
                    // empty dictionary comes back, so the request is sent without authentication
                    // headers.
                    var l_int_maxIntentos = 1;
                    if (p_int_intentos < l_int_maxIntentos)
                    {
                        this.f_autenticar();
                        return this.f_dic_armarHeadersAutenticacion(p_int_intentos + 1);
                    }
                    else
                    {
                        this.m_obj_sistemaIntegrar.a_str_token = string.Empty;
                        this.m_obj_sistemaIntegrar.f_strActualizar();
                    }
                }
            }
            return new Dictionary<string, string>();
        }
    }
}
