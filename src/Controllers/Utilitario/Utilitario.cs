/*
 * Provides utility operations for a web API. It produces PDF reports by calling the info_sammWeb
 * report service and returns each file as a JSON object holding its name and base64 content. It
 * also uploads attachments, resends stored HTTP requests, refreshes an exchange rate, lists
 * resources and attachments, and compresses or clears log and temp folders. Bulk reports run in
 * one of two ways. The synchronous path keeps a DataSet with a "registro" table and a
 * "configuracion" table, stores it as XML in a pending seg_registroPeticion row, and updates that
 * row after each record; the row's presence also serves as the cancel and resume signal. The
 * background path writes a log.xml per folder, zips the folder at the end, and
 * f_str_estadoDescarga polls for the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;
using Controllers.Miscelanea;
using Controllers.Seguridad;
using Newtonsoft.Json.Linq;
using samcore;
using samcore.Modelos.Utilitario;
using samm_logica;
using BRIVINEX.SAMM_info;
using BRIVINEX.TCRMServicesWebService;

namespace Controllers.Utilitario
{
    /// <summary>
    /// Implements IUtilitario. Most members depend on the user id, m_str_eid and m_str_uid passed
    /// to the three-argument constructor, which are used in database filters and in the calls to
    /// the report and file factories.
    /// </summary>
    public class Utilitario : IUtilitario
    {
        /// <summary>
        /// Used to tie bulk-report request-log rows to their owner and as the acting user for
        /// uploads and currency updates.
        /// </summary>
        public int m_int_idUsuario { get; set; }
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }
        /// <summary>
        /// Set only by the three-argument constructor. f_job_calcularTamanoAdjuntos reads it, so
        /// that method needs an instance built that way.
        /// </summary>
        private Miscelanea.MiscelaneaWS m_miscelaneaWS { get; }
        /// <summary>
        /// Base URL read from the sitioSammWeb setting. Paths such as
        /// "servicios/cli/info_sammWeb.asmx" are appended to it with no separator, so the setting
        /// must end with "/".
        /// </summary>
        private string m_str_sitioSammWeb;

        public Utilitario(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
            m_str_sitioSammWeb = WebConfigurationManager.AppSettings["sitioSammWeb"];
            m_miscelaneaWS = new MiscelaneaWS();
        }

        /// <summary>
        /// Leaves every member at its default: ids at zero, strings and m_miscelaneaWS null, and no
        /// site URL.
        /// </summary>
        public Utilitario()
        {
        }

        /// <summary>
        /// Validates the request, then passes the raw JSON to f_str_pathReporteGeneral. A reply
        /// starting with "link|" carries a local file path; any other reply is taken as error text
        /// and thrown as an ApplicationException, as are validation messages starting with
        /// "schema|".
        /// </summary>
        public string f_str_obtenerReportePDF(string p_str_request)
        {
            var txtError = f_str_validarCamposPrincipalesReportePDF(JObject.Parse(p_str_request));
            if (txtError == "")
            {
                var path = new info_sammWeb { Url = m_str_sitioSammWeb + "servicios/cli/info_sammWeb.asmx" }
                    .f_str_pathReporteGeneral(p_str_request, m_int_idUsuario, m_str_eid);
                var linkSearch = "link|";
                // For example, the reply "link|C:\rep\a.pdf" gives link "C:\rep\a.pdf" and nombre
                // "a.pdf".
                if (path.StartsWith(linkSearch))
                {
                    var link = path.Substring(linkSearch.Length,
                        path.Length - linkSearch.Length);
                    var base64 = Convert.ToBase64String(File.ReadAllBytes(link));
                    // The name is taken after the last backslash. With no backslash, LastIndexOf
                    // returns -1, the start becomes 0, and the whole path is used as the name.
                    var nombre = link.Substring(link.LastIndexOf("\\") + 1,
                        link.Length - (link.LastIndexOf("\\") + 1));
                    return new JObject { { "nombre", nombre }, { "base64", base64 } }.ToString();
                }

                // A reply without the prefix becomes the exception message below.
                txtError = path;
            }

            throw new ApplicationException(txtError);
        }

        /// <summary>
        /// Returns the same {nombre, base64} shape as f_str_obtenerReportePDF. The path comes from
        /// fp_str_generarReporte, which uses the first campoReporte entry's valor as the record id.
        /// </summary>
        public string f_str_obtenerDocumentoPDF(string p_str_request)
        {
            var jsonReportRequest = JObject.Parse(p_str_request);

            var txtError = f_str_validarCamposPrincipalesReportePDF(jsonReportRequest);

            if (txtError == "")
            {
                var path = fp_str_generarReporte(p_str_request);

                var base64 = Convert.ToBase64String(File.ReadAllBytes(path));
                var nombre = path.Substring(path.LastIndexOf("\\") + 1, path.Length - (path.LastIndexOf("\\") + 1));
                return new JObject { { "nombre", nombre }, { "base64", base64 } }.ToString();
            }

            throw new ApplicationException(txtError);
        }

        /// <summary>
        /// Returns "" when both fields hold text. Otherwise each failed check adds a message ending
        /// in ";", and the text gets a single "schema|" prefix. For example, a missing
        /// reporte_codigo alone gives "schema|Es necesario el campo reporte_codigo no vacio/null;".
        /// </summary>
        private string f_str_validarCamposPrincipalesReportePDF(JObject p_job_json)
        {
            var messageError = "";
            if (p_job_json["reporte_codigo"] == null || p_job_json["reporte_codigo"].ToString() == "")
                messageError += "Es necesario el campo reporte_codigo no vacio/null;";
            if (p_job_json["campoReporte"] == null || p_job_json["campoReporte"].ToString() == "")
                messageError += "Es necesario el campo campoReporte no vacio/null;";
            if (messageError != "")
                messageError = "schema|" + messageError;
            return messageError;
        }

        /// <summary>
        /// Reads the whole file as text. f_str_reenviarPeticiones uses it to load the stored JSON
        /// body for each resend.
        /// </summary>
        private string f_str_json(string p_str_path)
        {
            StreamReader sr = new StreamReader(p_str_path);
            return sr.ReadToEnd();
        }

        /// <summary>
        /// Sends the credentials as a JSON body to urlAPI + "api/login/authenticate" and returns
        /// the raw response body, or "" when there is no response stream. Only GetResponse sits
        /// inside the try, so a WebException there is returned as text ("url message"), while
        /// failures when opening the request stream propagate.
        /// </summary>
        private string f_token(string p_usr, string p_pwd)
        {
            string apiUrl = WebConfigurationManager.AppSettings["urlAPI"] + "api/login/authenticate";
            var request = (HttpWebRequest)WebRequest.Create(apiUrl);

            request.Method = "POST";
            request.ContentType = "application/json";
            request.Accept = "application/json";

            // The body must be fully written and the stream closed before GetResponse is called.
            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                streamWriter.Write("{\"Username\": \"" + p_usr + "\",\"Password\": \"" + p_pwd + "\"}");
                streamWriter.Flush();
                streamWriter.Close();
            }

            var apiResponse = "";
            try
            {
                using (var response = request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        if (stream == null)
                            return "";
                        using (var reader = new StreamReader(stream))
                        {
                            apiResponse = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException exc)
            {
                return apiUrl + " " + exc.Message;
            }

            return apiResponse;
        }

        /// <summary>
        /// Resends every row of v_peticionesReenviar. Each row supplies a target URL (URLlimpia),
        /// an id and a path to a stored JSON body (rutaJSON). Each POST adds either {respuesta,
        /// id_peticion} or {error, url} to the returned JSON array, so one failing URL does not
        /// stop the rest.
        /// </summary>
        public string f_str_reenviarPeticiones()
        {
            JArray job_respuesta = new JArray();
            string strURL = "";

            HttpWebRequest request;
            string json = "";

            string idPeticion = "";
            var table =
                capadatos.samm_datos.tablas.f_dtt_ejecutarcomando(
                    "select * from v_peticionesReenviar");
            f_token("usuario.demo", "<PASSWORD>");

            foreach (DataRow row in table.Rows)
            {
                strURL = row["URLlimpia"].ToString();
                idPeticion = row["id"].ToString();

                request = (HttpWebRequest)WebRequest.Create(strURL);
                // This file read is outside the try below, so a missing body file throws out of
                // the whole method instead of being recorded per row.
                json = f_str_json(row["rutaJSON"].ToString());

                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";

                // Builds a Basic authorization value: the ISO-8859-1 bytes of "user:password",
                // base64-encoded.
                var plainTextBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes("usuario.demo:<PASSWORD>");
                var authorization = Convert.ToBase64String(plainTextBytes);
                request.Headers.Add("Authorization", "Basic " + authorization);


                try
                {
                    using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                    {
                        streamWriter.Write(json);
                        streamWriter.Flush();
                        streamWriter.Close();
                    }

                    using (var response = request.GetResponse())
                    {
                        using (var stream = response.GetResponseStream())
                        {
                            // A missing response stream ends the whole method with "", and no
                            // array is returned.
                            if (stream == null)
                                return "";
                            using (var reader = new StreamReader(stream))
                            {
                                string resultado = reader.ReadToEnd();
                                // Removes quotes and the markup wrapping error replies so
                                // respuesta holds plain text. For example, "<Error>Sin
                                // datos</Error>" becomes "Sin datos", and "<a/>" becomes "a".
                                resultado = resultado.Replace("\"", "");
                                resultado = resultado.Replace("<Error>", "").Replace("</Error>", "").Replace("<", "").Replace("/>", "");
                                job_respuesta.Add(new JObject { { "respuesta", resultado }, { "id_peticion", idPeticion } });
                            }
                        }
                    }
                }
                catch (WebException exc)
                {
                    // Only WebException is caught here. The row's URL is kept so the caller can
                    // see which target failed.
                    job_respuesta.Add(new JObject { { "error", exc.Message }, { "url", strURL } });
                }
            }

            return job_respuesta.ToString();
        }

        /// <summary>
        /// The request is an object whose first property name is the target table. Its value is an
        /// array of items with codigo, id, nombre, descripcion and base64. Each item is stored
        /// under ubicacionSitioPrincipal\archivos\&lt;tabla&gt;\&lt;id&gt;\ and gets a response
        /// built by f_job_armarRespuesta from its codigo and the message "ok|descripcion",
        /// "schema|..." or the loader's text.
        /// </summary>
        public string f_str_subirAdjunto(string p_str_request)
        {
            string str_mensaje = "";
            bool bln_principal = false;
            var ubicacionServicio = System.Configuration.ConfigurationManager.AppSettings["ubicacionSitioPrincipal"];

            JToken request = JObject.Parse(p_str_request);
            // Takes the first property's name as the table. An empty object has no first token,
            // and the cast then fails.
            var tabla = ((JProperty)request.First).Name;

            var listaRespuestas = new JArray();
            var lstRequest = JArray.Parse(request.SelectToken(tabla).ToString());
            string str_codigo;
            var obj_miscelaneaWS = new MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);
            foreach (JObject info in lstRequest)
            {
                str_codigo = info.SelectToken("codigo")?.ToString();
                // Only the exact, case-sensitive code "PRINCIPAL" marks the file as the principal
                // attachment.
                bln_principal = str_codigo == "PRINCIPAL";

                // La tabla, el id y el nombre deben dejar el archivo dentro de la carpeta de adjuntos ("\" es separador, como en Windows)
                if (!Controllers.Servicios.Click.Reporte.f_bol_rutaDentroDeCarpeta(Path.Combine(ubicacionServicio + "\\archivos\\" + tabla + "\\" +
                    info.SelectToken("id") + "\\", info.SelectToken("nombre").ToString()).Replace('\\', Path.DirectorySeparatorChar),
                    (ubicacionServicio + "\\archivos\\").Replace('\\', Path.DirectorySeparatorChar)))
                    str_mensaje = "schema|El archivo queda fuera de la carpeta de adjuntos: " + tabla + "\\" + info.SelectToken("id") + "\\" + info.SelectToken("nombre");
                else
                    str_mensaje = FabricaArchivo.f_obj_obtenerArchivo().f_str_cargarArchivo((int)info.SelectToken("id"),
                        tabla, info.SelectToken(
                            "descripcion").ToString(),
                        info.SelectToken("base64").ToString(), info.SelectToken("nombre").ToString(),
                        ubicacionServicio + "\\archivos\\" + tabla + "\\" +
                        info.SelectToken("id").ToString() + "\\", bln_principal, m_int_idUsuario, m_str_uid, m_str_eid);

                // The loader returns "" on success, so an empty result becomes an ok message
                // carrying the item's description.
                if (str_mensaje == "")
                    str_mensaje = "ok|" + info.SelectToken("descripcion").ToString();

                listaRespuestas.Add(obj_miscelaneaWS.f_job_armarRespuesta(str_codigo, str_mensaje, 0));
            }

            return listaRespuestas.ToString();
        }

        /// <summary>
        /// Builds a definitions object chosen by the app name, compared case-insensitively.
        /// "appcliente" gets pdfReporte. "sammapplogistica" gets img, pdfReporte, rol and
        /// secciones. "paginasolicitud" gets img. Any other name returns "{}".
        /// </summary>
        public string f_str_definiciones(string p_str_app)
        {
            JObject responseObject = new JObject();
            int iFormato;
            // For appcliente, any integer formatoOT, including 0 or a negative number, is used to
            // load rep_reporte. The logistics branch below requires a value greater than 0.
            if (p_str_app.ToLower() == "appcliente" &&
                int.TryParse(samcore.Aplicacion.f_str_parametroGeneral("formatoOT", "mobile", m_str_eid), out iFormato))
            {
                responseObject.Add("pdfReporte", new capadatos.samm_datos.rep_reporte(iFormato).a_str_reporte_codigo);
            }

            if (p_str_app.ToLower() == "sammapplogistica")
            {
                var user = new Usuario(m_int_idUsuario, m_str_eid, m_str_uid);
                responseObject.Add("img", m_str_sitioSammWeb + "images/interfaz/logoempresa.png");
                if (int.TryParse(samcore.Aplicacion.f_str_parametroGeneral("formatoOT", "mobile", m_str_eid),
                    out iFormato) && iFormato > 0)
                {
                    responseObject.Add("pdfReporte",
                        new capadatos.samm_datos.rep_reporte(iFormato).a_str_reporte_codigo);
                }

                // rol and secciones come from the current user and from the technical diary for
                // the same user, eid and uid.
                responseObject.Add("rol", user.f_str_rolApp());
                responseObject.Add("secciones",
                    FabricaDiarioTecnico.f_obj_obtenerDiario(m_int_idUsuario, m_str_eid, m_str_uid)
                        .f_str_seccionesReporte());
            }

            if (p_str_app.ToLower() == "paginasolicitud")
            {
                responseObject.Add("img", m_str_sitioSammWeb + "images/interfaz/logoempresa.png");
            }

            return responseObject.ToString();
        }

        /// <summary>
        /// Reads the active general-module configuration whose valor is a currency id. If that id
        /// is greater than 0 and the active currency has no modification dated today (yyyy-MM-dd,
        /// compared through CONVERT style 120), the method fetches today's rate through queryTCRM
        /// and passes it to f_str_cambioTrm. A missing configuration row or a valor of 0 does
        /// nothing.
        /// </summary>
        public void s_actualizarTRM()
        {
            var today = DateTime.Now.ToString("yyyy-MM-dd");

            DataTable dttConfiguracion = capadatos.samm_datos.gen_config.f_dttgen_configes(
                "config = 'superfinancieraTrm' and modulo = 'general' and  active = 1", "", "", m_str_eid);
            if (dttConfiguracion.Rows.Count > 0 && Convert.ToInt32(dttConfiguracion.Rows[0]["valor"]) > 0)
            {
                DataTable dttMoneda = capadatos.samm_datos.gen_moneda.f_dttgen_monedas(
                    "id = " + dttConfiguracion.Rows[0]["valor"] + " and active = 1  and CONVERT(VARCHAR(10),fechaModificacion,120) = '" +
                    DateTime.Now.ToString("yyyy-MM-dd") + "'", "", "", m_str_eid);
                if (dttMoneda.Rows.Count == 0) //Si no se ha consultado hoy la Trm
                {
                    // Sets the process-wide protocol to TLS 1.2 before the remote call, which
                    // affects every later request in the process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    var port = new TcrmServicesInterfaceClient();
                    var trmTODAY = port.queryTCRM(today).value;
                    samcore.FabricaMoneda.obtenerMoneda(m_int_idUsuario, m_str_eid)
                        .f_str_cambioTrm(trmTODAY.ToString());
                }
            }
        }

        #region Reporte masivo

        /// <summary>
        /// Adds the bulk-only fields to the PDF checks. filtro only has to be present and may be an
        /// empty string, while tabla must hold text.
        /// </summary>
        private string f_str_validarCamposPrincipalesReporteMasivo(JObject p_job_json)
        {
            string txtError = "";
            txtError += f_str_validarCamposPrincipalesReportePDF(p_job_json);
            if (p_job_json["tabla"] == null || p_job_json["tabla"].ToString() == "")
                txtError += "Es necesario el campo tabla no vacio/null;";
            if (p_job_json["filtro"] == null)
                txtError += "Es necesario el campo filtro no vacio/null;";

            if (txtError != "")
                txtError = "schema|" + txtError;
            return txtError;
        }

        /// <summary>
        /// URL-decodes filtro before querying. For example, "estado%3D1" becomes "estado=1".
        /// </summary>
        private DataTable fp_dtt_consultarRegistros(JObject p_job_json)
        {
            var filtro = HttpUtility.UrlDecode(p_job_json["filtro"].ToString());
            return fp_dtt_consultarRegistros(p_job_json["tabla"].ToString(), filtro);
        }


        /// <summary>
        /// Returns id, &lt;tabla&gt;_prefijo as prefijo, &lt;tabla&gt;_documento_numero as numero
        /// and an empty resultado column. For example, tabla "ot" reads ot_prefijo and
        /// ot_documento_numero. resultado then holds each record's outcome: "" for pending, "ok",
        /// or error text.
        /// </summary>
        private DataTable fp_dtt_consultarRegistros(string p_str_tabla, string p_str_filtro)
        {
            // El nombre de la tabla va en el SQL: debe ser el de una tabla o vista de la base de datos
            if (capadatos.samm_datos.tablas.f_lst_columnas(p_str_tabla).Count == 0)
                throw new ApplicationException("No existe la tabla " + p_str_tabla);
            var tmp = samm_logica.Aplicacion.f_dtt_datosXtabla(p_str_tabla, p_str_filtro,
                "id," + p_str_tabla + "_prefijo prefijo," + p_str_tabla + "_documento_numero numero,'' resultado",
                m_str_eid);
            // The table name "registro" is the key the bulk methods use to find this table inside
            // the DataSet.
            tmp.TableName = "registro";
            return tmp;
        }

        /// <summary>
        /// Appends a row and fills the last row by index, so parameters keep their insertion order.
        /// </summary>
        private void sp_asignarParametroReporteMasivo(ref DataTable p_dtt_configuracion, string p_str_parametro,
            string p_str_valor)
        {
            p_dtt_configuracion.Rows.Add(p_dtt_configuracion.NewRow());
            p_dtt_configuracion.Rows[p_dtt_configuracion.Rows.Count - 1]["parametro"] = p_str_parametro;
            p_dtt_configuracion.Rows[p_dtt_configuracion.Rows.Count - 1]["valor"] = p_str_valor;
        }

        /// <summary>
        /// The parameter names written here are the keys that
        /// fp_str_obtenerValorParametroReporteMasivo and sp_asignarValorParametroReporteMasivo look
        /// up later. Renaming one breaks those lookups.
        /// </summary>
        private DataTable fp_dtt_generaTablaConfiguracionReporteMasivo(string p_str_rutaComprension,
            string p_str_reporteCodigo,
            string p_str_nombreUsuario, string p_str_filtro, string p_str_tabla, string p_str_avance)
        {
            var tmp = new DataTable("configuracion");
            tmp.Columns.Add("parametro");
            tmp.Columns.Add("valor");
            sp_asignarParametroReporteMasivo(ref tmp, "rutaCompresion", p_str_rutaComprension);
            sp_asignarParametroReporteMasivo(ref tmp, "reporteCodigo", p_str_reporteCodigo);
            sp_asignarParametroReporteMasivo(ref tmp, "nombreUsuario", p_str_nombreUsuario);
            sp_asignarParametroReporteMasivo(ref tmp, "filtro", p_str_filtro);
            sp_asignarParametroReporteMasivo(ref tmp, "tabla", p_str_tabla);
            sp_asignarParametroReporteMasivo(ref tmp, "detalleAvance", p_str_avance);
            tmp.TableName = "configuracion";
            return tmp;
        }

        /// <summary>
        /// Creates a timestamped folder under Archivos\Temp. With no pending job for this user, it
        /// builds "registro" and "configuracion" fresh and inserts a request-log row holding the
        /// XML. If a pending job exists, it rebuilds the DataSet from the stored XML and re-queries
        /// only the records after the last processed id.
        /// </summary>
        private DataSet fp_ds_generarDetalleReporteMasivo(JObject p_job_json)
        {
            string rutaCarpetaSitio = System.Configuration.ConfigurationManager.AppSettings["ubicacionSitioPrincipal"] +
                                      "\\Archivos\\Temp\\" +
                                      DateTime.Now.ToString("yyyyMMddHHmmss");
            string psXmlConfiguracion = string.Empty;
            string psFiltro = string.Empty;
            DataSet tmp = new DataSet();
            Directory.CreateDirectory(rutaCarpetaSitio);
            sp_obtenerconfiguracionPerdida(ref psXmlConfiguracion, ref psFiltro);
            if (string.IsNullOrEmpty(psXmlConfiguracion)
                && string.IsNullOrEmpty(psFiltro))
            {
                // Copy gives a table not owned by another DataSet, because a DataTable can belong
                // to only one DataSet.
                tmp.Tables.Add(fp_dtt_consultarRegistros(p_job_json).Copy());
                tmp.Tables.Add(fp_dtt_generaTablaConfiguracionReporteMasivo(rutaCarpetaSitio,
                    p_job_json["reporte_codigo"].ToString(),
                    p_job_json["nombreUsuario"].ToString(), p_job_json["filtro"].ToString(),
                    p_job_json["tabla"].ToString(), fp_str_obtenerAvanceReporteMasivo(tmp)).Copy());
                // The inserted row marks the job as running. It drives cancellation, the check for
                // other users' jobs, and resuming.
                fp_str_registrarConfiguracionReporteMasivo(tmp);
            }
            else
            {
                var srTmp = new StringReader(psXmlConfiguracion);
                // The first stored XML still contains "registro". Later updates drop it, so a job
                // resumed after at least one record normally re-queries below.
                tmp.ReadXml(srTmp);
                if (!string.IsNullOrEmpty(fp_str_obtenerValorParametroReporteMasivo(tmp, "filtro")))
                {
                    // For example, stored filtro "estado%3D1" and psFiltro " id>120" give
                    // "estado=1 and  id>120". An empty stored filtro leaves only " id>120".
                    psFiltro = HttpUtility.UrlDecode(fp_str_obtenerValorParametroReporteMasivo(tmp, "filtro")) +
                               " and " + psFiltro;
                }

                if (!tmp.Tables.Contains("registro"))
                {
                    tmp.Tables.Add(
                        fp_dtt_consultarRegistros(fp_str_obtenerValorParametroReporteMasivo(tmp, "tabla"), psFiltro)
                            .Copy());
                }
            }

            return tmp;
        }

        /// <summary>
        /// Counts records by their resultado value and formats a progress text with every space
        /// turned into "#". For example, 10 records with 3 "ok", 1 error and 6 empty give
        /// Porc.avance (3+1)/10*100 = 40.
        /// </summary>
        private string fp_str_obtenerAvanceReporteMasivo(DataSet p_ds_reporte)
        {
            string tmpFormato =
                "Total registros: {0}" + Environment.NewLine +
                " Reportes creados: {1}" + Environment.NewLine +
                " Reportes con inconsistencias: {2}" + Environment.NewLine +
                " Reporte faltantes: {3}" + Environment.NewLine +
                " Porc.avance: {4}";
            double total = 0,
                creados = 0,
                inconsistencias = 0,
                faltantes = 0,
                procceso = 0;
            total = p_ds_reporte.Tables["registro"].Rows.Count;
            creados = p_ds_reporte.Tables["registro"].Select("resultado='ok'").Length;
            // An inconsistency is any resultado that is neither "ok" nor empty, that is, stored
            // error text.
            inconsistencias = p_ds_reporte.Tables["registro"].Select("resultado<>'ok' and resultado<>''").Length;
            faltantes = p_ds_reporte.Tables["registro"].Select("resultado=''").Length;
            // With no records the percentage stays 0, which avoids dividing by zero.
            if (total > 0)
            {
                procceso = (creados + inconsistencias) / total * 100;
                procceso = Math.Round(procceso, 2);
            }

            return string.Format(tmpFormato, total, creados, inconsistencias, faltantes, procceso).Replace(" ", "#");
        }

        /// <summary>
        /// Inserts the request-log row with esExitosa false and code "reporteMasivo". The other
        /// bulk methods find this pending job by that code and flag.
        /// </summary>
        private string fp_str_registrarConfiguracionReporteMasivo(DataSet p_ds_detalleReporteMasivo)
        {
            string xmlConfiguracion = p_ds_detalleReporteMasivo.GetXml();
            return new capadatos.samm_datos.seg_registroPeticion(m_int_idUsuario)
            {
                a_int_id_usuario = m_int_idUsuario,
                a_bol_esExitosa = false,
                a_str_aplicacion = "APIREPAMASIVO",
                a_str_registroPeticion_codigo = "reporteMasivo",
                a_str_mensajeRespuesta = xmlConfiguracion
            }.f_strInsertar(m_str_uid, m_str_eid);
        }

        /// <summary>
        /// Updates the single pending job for this user. registroPeticion stores the last processed
        /// id, and mensajeRespuesta stores the current configuration XML. With zero or several
        /// pending rows nothing is written and a message is returned instead.
        /// </summary>
        private string fp_str_actualizaEstadoReporteMasivo(string p_str_idActual, string p_str_xmlConfiguracion)
        {
            DataTable dttPeticion = capadatos.samm_datos.seg_registroPeticion.f_dttseg_registroPeticiones(
                "registroPeticion_codigo ='reporteMasivo' and active=1 and esexitosa=0 and id_usuario=" +
                m_int_idUsuario.ToString(), "", "", m_str_eid);
            if (dttPeticion.Rows.Count == 1)
                return new capadatos.samm_datos.seg_registroPeticion(Convert.ToInt32(dttPeticion.Rows[0]["id"]),
                    m_int_idUsuario)
                {
                    a_str_registroPeticion = p_str_idActual,
                    a_str_mensajeRespuesta = p_str_xmlConfiguracion
                }.f_strActualizar();
            return "No existe registro en BD de reportes masivos en proceso";
        }

        /// <summary>
        /// Reads back what fp_str_actualizaEstadoReporteMasivo stored. Unless exactly one pending
        /// row exists, both ref values stay empty and the caller starts a new job.
        /// </summary>
        private void sp_obtenerconfiguracionPerdida(ref string p_str_xmlconfiguracion, ref string p_str_filtroAdicional)
        {
            DataTable dttPeticion = capadatos.samm_datos.seg_registroPeticion.f_dttseg_registroPeticiones(
                "registroPeticion_codigo ='reporteMasivo' and active=1 and esexitosa=0 and id_usuario=" +
                m_int_idUsuario.ToString(), "", "", m_str_eid);
            if (dttPeticion.Rows.Count == 1)
            {
                long iAux;
                // For example, stored "57" gives " id>57". A non-numeric or empty value gives "
                // id>0", so every record is included.
                p_str_filtroAdicional = " id>" + (long.TryParse(dttPeticion.Rows[0]["registroPeticion"].ToString(),
                    out iAux)
                    ? dttPeticion.Rows[0]["registroPeticion"].ToString()
                    : "0");
                p_str_xmlconfiguracion = dttPeticion.Rows[0]["mensajeRespuesta"].ToString();
            }
        }

        /// <summary>
        /// Records one record's outcome. A response that is an existing file path marks the record
        /// "ok" and copies the file into the rutaCompresion folder. Any other text is stored as the
        /// result and appended to log.txt as "prefijo-numero|text", for example "A-15|Sin datos".
        /// Progress is then saved to the request-log row.
        /// </summary>
        private void s_registrarResultadoReporte(string p_str_id, string p_str_respuesta,
            ref DataSet p_ds_reporteMasivo)
        {
            string strAvance;
            // The id is compared as text. The loop normally matches one row, and each match saves
            // the state once.
            foreach (DataRow row in p_ds_reporteMasivo.Tables["registro"].Select("id ='" + p_str_id + "'", "id asc"))
            {
                string directorioSalida = fp_str_obtenerValorParametroReporteMasivo(p_ds_reporteMasivo, "rutaCompresion");
                row["resultado"] = File.Exists(p_str_respuesta) ? "ok" : p_str_respuesta;
                if (File.Exists(p_str_respuesta))
                {
                    byte[] bytesFile = File.ReadAllBytes(p_str_respuesta);
                    string nombreArchivoResp = p_str_respuesta.Split('\\')[p_str_respuesta.Split('\\').Length - 1];
                    File.WriteAllBytes(directorioSalida + "\\" + nombreArchivoResp, bytesFile);
                }
                else
                {
                    File.AppendAllText(directorioSalida + "\\log.txt",
                        row["prefijo"] + "-" + row["numero"] + "|" + p_str_respuesta + Environment.NewLine);
                }

                strAvance = fp_str_obtenerAvanceReporteMasivo(p_ds_reporteMasivo);
                //Establecer estado de avance
                sp_asignarValorParametroReporteMasivo(ref p_ds_reporteMasivo, "detalleAvance", strAvance);
                //Consolidar estado
                DataSet t_ds_estado = p_ds_reporteMasivo.Copy();

                t_ds_estado.Tables.Remove("registro");
                fp_str_actualizaEstadoReporteMasivo(p_str_id, t_ds_estado.GetXml());
            }
        }

        /// <summary>
        /// Uses the first campoReporte valor as the record id and looks up the report id by
        /// reporte_codigo in rep_reporte, then asks the service for the document path. Service
        /// exceptions come back as their message, so callers tell success apart with File.Exists.
        /// Parse and lookup errors still throw.
        /// </summary>
        private string fp_str_generarReporte(string p_str_request)
        {
            JObject request = JObject.Parse(p_str_request);
            info_sammWeb reportSvc = new info_sammWeb();
            string sitioSammWeb = WebConfigurationManager.AppSettings["sitioSammWeb"];
            reportSvc.Url = sitioSammWeb + "servicios/cli/info_sammWeb.asmx";
            var int_idRegistro =
                (int)request
                    .SelectToken("campoReporte")
                    [0]
                    .SelectToken("valor");
            var int_idReporte =
                new ConsultaBD().f_int_buscarValor("reporte_codigo",
                    request.SelectToken("reporte_codigo").ToString(),
                    "rep_reporte");

            string rta = string.Empty;
            try
            {
                rta = reportSvc.f_str_pathReporteDocumento(int_idRegistro, int_idReporte, m_str_eid);
            }
            catch (Exception excepcion)
            {
                rta = excepcion.Message;
            }

            return rta;
        }

        /// <summary>
        /// Loads the whole file into memory and closes it before returning a StringReader, so the
        /// same path can later be rewritten with WriteXml. Read errors are rethrown with the path
        /// added.
        /// </summary>
        private StringReader xmlSR(string p_str_pathArchivo)
        {
            string text = "";
            try
            {
                var sr = new StreamReader(p_str_pathArchivo);
                text = sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("No se pudo leer {0}. {1}", p_str_pathArchivo, e.Message), e);
            }

            return new StringReader(text);
        }

        /// <param name="p_str_request">Cadena de texto con el JSON del reporte masivo</param>
        private async Task fp_str_generarReporteAsync(string p_str_request, string p_str_dir)
        {
            // Generates one document like fp_str_generarReporte, moves the file into temp\<dir>,
            // and appends {id, estado, mensaje} to that folder's log.xml. estado stays "FALLO"
            // unless the file existed and was moved.
            DataSet dsLog = new DataSet();
            var log = WebConfigurationManager.AppSettings["ubicacionSitioPrincipal"] + "/archivos/temp/" + p_str_dir +
                      "/log.xml";
            string estado = "FALLO";

            // Makes sure the folder and a schema-only log exist so ReadXml below yields a table
            // with the expected columns.
            if (!File.Exists(log))
            {
                fp_dtt_estructura(log);
            }

            dsLog.ReadXml(xmlSR(log), XmlReadMode.Auto);
            JObject request = JObject.Parse(p_str_request);
            info_sammWeb reportSvc = new info_sammWeb();
            var sitioSammWeb = WebConfigurationManager.AppSettings["sitioSammWeb"];
            reportSvc.Url = sitioSammWeb + "servicios/cli/info_sammWeb.asmx";
            var int_idRegistro =
                (int)request
                .SelectToken("campoReporte")
                [0]
                .SelectToken("valor");
            var int_idReporte =
                new ConsultaBD().f_int_buscarValor("reporte_codigo",
                    request.SelectToken("reporte_codigo").ToString(),
                    "rep_reporte");
            string rta = string.Empty;
            try
            {
                rta = reportSvc.f_str_pathReporteDocumento(int_idRegistro, int_idReporte, m_str_eid);

                if (File.Exists(rta))
                {
                    // The Replace is case-sensitive. For example, "...\archivos\temp\r.pdf"
                    // becomes "...\archivos\temp\<dir>\r.pdf", and a path without that exact
                    // segment is moved onto itself.
                    File.Move(rta, rta.Replace("archivos\\temp", "archivos\\temp\\" + p_str_dir));
                    estado = "OK";
                }
            }
            catch (Exception excepcion)
            {
                rta = excepcion.Message;
            }

            var row = dsLog.Tables[0].NewRow();
            row["id"] = int_idRegistro;
            row["estado"] = estado;
            row["mensaje"] = rta;
            dsLog.Tables[0].Rows.Add(row);
            dsLog.WriteXml(log);
        }

        /// <summary>
        /// Requests one document from this API's documentopdf endpoint, which replies with {nombre,
        /// base64}. It then moves the file with that name from archivos\temp into temp\&lt;dir&gt;
        /// and appends a row to log.xml. Because it contains no await, each call runs to completion
        /// before returning.
        /// </summary>
        private async Task fp_generarReporteAsync(string p_str_request, string p_str_dir)
        {
            DataSet dsLog = new DataSet();
            string estado = "FALLO";
            string log = WebConfigurationManager.AppSettings["ubicacionSitioPrincipal"] + "/archivos/temp/" + p_str_dir +
                         "/log.xml";

            if (!File.Exists(log))
            {
                fp_dtt_estructura(log);
            }

            dsLog.ReadXml(xmlSR(log), XmlReadMode.Auto);
            JObject request = JObject.Parse(p_str_request);
            var int_idRegistro =
                (int)request
                .SelectToken("campoReporte")
                [0]
                .SelectToken("valor");
            string rta = string.Empty;

            var apiurl = WebConfigurationManager.AppSettings["urlAPI"] + "/api/util/documentopdf";
            var httpRequest = (HttpWebRequest)WebRequest.Create(apiurl);
            // Requires Thread.CurrentPrincipal.Identity to be a BasicAuthenticationIdentity;
            // otherwise the cast yields null and reading Password throws.
            string svcCredentials = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1")
                .GetBytes("token@descarga" + ":" + (Thread.CurrentPrincipal.Identity as BasicAuthenticationIdentity).Password));
            httpRequest.Headers.Add("Authorization", "Basic " + svcCredentials);


            httpRequest.Method = "POST";
            httpRequest.ContentType = "application/json";
            httpRequest.Accept = "application/json";
            using (var streamWriter = new StreamWriter(httpRequest.GetRequestStream()))
            {
                // The body uses the same shape that f_str_validarCamposPrincipalesReportePDF
                // requires, with the record id sent as a string.
                streamWriter.Write("{\"reporte_codigo\": \"" + request.SelectToken("reporte_codigo").ToString() +
                                   "\",\"campoReporte\": [{\"campo\": \"id\",\"valor\": \"" + int_idRegistro.ToString() + "\"}]}");
                streamWriter.Flush();
                streamWriter.Close();
            }

            var apiResponse = "";
            rta = "";
            try
            {
                using (var response = httpRequest.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        // With no response stream the method returns without adding a log row, so
                        // that record is never counted.
                        if (stream == null)
                            return;
                        using (var reader = new StreamReader(stream))
                        {
                            apiResponse = reader.ReadToEnd();
                            // estado becomes "OK" once the reply is read, even if the move below
                            // fails. In that case mensaje holds the error text.
                            estado = "OK";
                        }
                    }
                }
            }
            catch(WebException exc)
            {
                rta = apiurl + " " + exc.Message;
            }
            if (apiResponse != "")
                rta = WebConfigurationManager.AppSettings["ubicacionSitioPrincipal"] + "\\archivos\\temp\\" + JObject.Parse(apiResponse).SelectToken("nombre").ToString();
            if (File.Exists(rta))
            {
                try
                {
                    File.Move(rta, rta.Replace("archivos\\temp", "archivos\\temp\\" + p_str_dir));
                }
                catch (IOException exc)
                {
                    // The move throws IOException when, for example, a file with that name already
                    // exists in the target folder.
                    rta = apiurl + " " + exc.Message;
                }
            }

            // Each call rereads and rewrites the whole log, so it grows by one row per processed
            // record.
            var row = dsLog.Tables[0].NewRow();
            row["id"] = int_idRegistro;
            row["estado"] = estado;
            row["mensaje"] = rta;
            dsLog.Tables[0].Rows.Add(row);
            dsLog.WriteXml(log);
        }

        /// <summary>
        /// Creates the folder if needed and writes only an XML schema with columns id, estado and
        /// mensaje. Reading that file then gives an empty table ready for rows. An existing file is
        /// left untouched.
        /// </summary>
        private DataTable fp_dtt_estructura(string strPath)
        {
            var tmp = new DataTable();
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(strPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(strPath));
                }

                if (!File.Exists(strPath))
                {
                    var dtLog = new DataSet();
                    tmp.Columns.Add("id");
                    tmp.Columns.Add("estado");
                    tmp.Columns.Add("mensaje");
                    dtLog.Tables.Add(tmp);
                    dtLog.WriteXmlSchema(strPath);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("No se pudo leer {0}. {1}", strPath, e.Message), e);
            }

            return tmp;
        }

        /// <summary>
        /// Returns the valor of the first row whose parametro matches exactly. It throws when the
        /// parameter or the "configuracion" table is missing.
        /// </summary>
        private string fp_str_obtenerValorParametroReporteMasivo(DataSet p_ds, string p_str_parametro)
        {
            return p_ds.Tables["configuracion"].Select("parametro='" + p_str_parametro + "'")[0]["valor"].ToString();
        }

        /// <summary>
        /// Does nothing when the parameter is absent; only existing parameters are overwritten.
        /// </summary>
        private void sp_asignarValorParametroReporteMasivo(ref DataSet p_ds, string p_str_parametro,
            string p_str_valor)
        {
            if (p_ds.Tables["configuracion"].Select("parametro='" + p_str_parametro + "'").Length > 0)
                p_ds.Tables["configuracion"].Select("parametro='" + p_str_parametro + "'")[0]["valor"] = p_str_valor;
        }

        /// <summary>
        /// The job counts as cancelled once no pending "reporteMasivo" row remains for this user,
        /// for example after the row is deactivated or marked successful.
        /// </summary>
        private bool fp_bol_reporteMasivoCancelado()
        {
            return capadatos.samm_datos.seg_registroPeticion.f_dttseg_registroPeticiones(
                "registroPeticion_codigo ='reporteMasivo' and active=1 and esexitosa=0 and id_usuario=" +
                m_int_idUsuario.ToString(), "", "", m_str_eid).Rows.Count <= 0;
        }

        /// <summary>
        /// Both branches set resultado to "0". With a DataSet, descarga is the output folder path
        /// with the local root replaced by the site URL and ".zip" appended; for example, root R,
        /// site S and folder R\Archivos\Temp\X give S\Archivos\Temp\X.zip.
        /// </summary>
        private string f_str_manejoResultadosReporteMasivo(DataSet p_ds, string p_str_error)
        {
            JObject respuesta = new JObject();
            if (p_ds != null)
            {
                var ubicacionSitioPrincipal = WebConfigurationManager.AppSettings["ubicacionSitioPrincipal"];
                var sitioSammWeb = WebConfigurationManager.AppSettings["sitioSammWeb"];
                respuesta.Add("resultado", "0");
                respuesta.Add("detalle", fp_str_obtenerValorParametroReporteMasivo(p_ds, "rutaCompresion"));
                respuesta.Add("filtro", fp_str_obtenerValorParametroReporteMasivo(p_ds, "filtro"));
                respuesta.Add("descarga",
                    fp_str_obtenerValorParametroReporteMasivo(p_ds, "rutaCompresion").Replace(ubicacionSitioPrincipal,
                        sitioSammWeb) + ".zip");
            }
            else
            {
                respuesta.Add("resultado", "0");
                respuesta.Add("detalle", p_str_error);
            }

            return respuesta.ToString();
        }

        /// <summary>
        /// Returns a resource message naming the first other user who has a pending bulk job, or ""
        /// when none exists.
        /// </summary>
        private string fp_str_validarReporteMasivoOtrosUsuario()
        {
            string rta = string.Empty;
            var dttPeticion = capadatos.samm_datos.seg_registroPeticion.f_dttseg_registroPeticiones(
                "registroPeticion_codigo ='reporteMasivo' and active=1 and esexitosa=0 and id_usuario not in (" +
                m_int_idUsuario.ToString() + ")", "", "", m_str_eid);
            if (dttPeticion.Rows.Count > 0)
            {
                rta = string.Format(samm_logica.Aplicacion.f_str_textoRecurso("res_mensajes", "usuarioconReporte"),
                    dttPeticion.Rows[0]["seg_usuario_nombre"].ToString());
            }

            return rta;
        }

        /// <summary>
        /// Runs a bulk job synchronously. It validates the request, refuses to start while another
        /// user has a pending job, builds or resumes the detail DataSet, then generates and records
        /// one report per record, checking for cancellation before each one. Validation errors are
        /// thrown; a conflicting job is returned as JSON.
        /// </summary>
        public string f_str_ejecutarReporteMasivo(string p_str_request)
        {
            var jsonReportRequest = JObject.Parse(p_str_request);

            var txtError = f_str_validarCamposPrincipalesReporteMasivo(jsonReportRequest);

            // "|" becomes "{{" and "-" becomes "}}", so the format yields, for example,
            // "{reporte_codigo:'R1',campoReporte:[{campo:'id',valor:'5'}]}". JObject.Parse accepts
            // these single quotes.
            var cstrFormatJson = "|reporte_codigo:'{0}',campoReporte:[|campo:'id',valor:'{1}'-]-";

            if (string.IsNullOrEmpty(txtError))
            {
                txtError = fp_str_validarReporteMasivoOtrosUsuario();
                if (string.IsNullOrEmpty(txtError))
                {
                    //1.Crear log en carpeta Archivos/Temp
                    DataSet dsDetalleReporteMasivo = fp_ds_generarDetalleReporteMasivo(jsonReportRequest);
                    //2.Empezar ciclo 
                    foreach (DataRow dr in dsDetalleReporteMasivo.Tables["registro"].Rows)
                    {
                        // Queries the database before every record, so a cancellation takes effect
                        // between two reports.
                        if (!fp_bol_reporteMasivoCancelado())
                        {
                            // las llaves van en el formato, no en el texto armado, para que un código con "-" quede igual
                            txtError = fp_str_generarReporte(string
                                .Format(cstrFormatJson.Replace("|", "{{").Replace("-", "}}"), jsonReportRequest["reporte_codigo"],
                                    dr["id"]));

                            s_registrarResultadoReporte(dr["id"].ToString(), txtError,
                                ref dsDetalleReporteMasivo);
                        }
                        else
                        {
                            // The break leaves text containing "error", which sends the summary
                            // below down the error branch.
                            txtError = "error|Reporte cancelado por el usuario";
                            break;
                        }
                    }


                    // Only the text left by the last iteration is examined: a file path after
                    // success, a message after a failure, or the cancellation text.
                    txtError = f_str_manejoResultadosReporteMasivo(
                        txtError.Contains("error") ? null : dsDetalleReporteMasivo,
                        txtError.Replace("error|", ""));
                }
                else
                {
                    txtError = f_str_manejoResultadosReporteMasivo(null, txtError.Replace("error|", ""));
                }

                return txtError;
            }
            else
            {
                throw new ApplicationException(txtError);
            }
        }

        /// <summary>
        /// Starts a bulk job in the background and returns at once with the record count and a
        /// keyGen. keyGen is the folder name: yyMMddHHmmss followed by the user id, so user 42
        /// gives twelve digits then "42". The client passes keyGen to f_str_estadoDescarga to
        /// follow progress.
        /// </summary>
        public async Task<string> f_str_iniciarReporteMasivoAsync(string p_str_request)
        {
            DataTable dtt_OTTs;
            var t_job = JObject.Parse(p_str_request);
            var txtError = f_str_validarCamposPrincipalesReporteMasivo(t_job);
            var cstrFormatJson = "|reporte_codigo:'{0}',campoReporte:[|campo:'id',valor:'{1}'-]-";
            string strCarpeta = DateTime.Now.ToString("yyMMddHHmmss") + m_int_idUsuario.ToString();

            if (string.IsNullOrEmpty(txtError))
            {
                if (string.IsNullOrEmpty(txtError))
                {
                    dtt_OTTs = fp_dtt_consultarRegistros(t_job);
                    // The task is not awaited. Inside it, fp_generarReporteAsync has no await, so
                    // the records are processed one after another and the zip is built only after
                    // the last one.
                    Task.Run(async () =>
                    {
                        foreach (DataRow row in dtt_OTTs.Rows)
                        {
                            fp_generarReporteAsync(
                                string.Format(cstrFormatJson.Replace("|", "{{").Replace("-", "}}"), t_job["reporte_codigo"], row["id"]),
                                strCarpeta);
                        }

                        // The zip appears only when every record is done, and f_str_estadoDescarga
                        // treats its existence as completion.
                        sp_finalizarRegistroReporteMasivo(strCarpeta);
                    });

                    // Runs right after the task starts, so the reply reports how many records will
                    // be processed rather than how many are finished.
                    txtError = fp_str_respuestaIniciar(dtt_OTTs.Rows.Count, strCarpeta);
                }
                else
                {
                    txtError = f_str_manejoResultadosReporteMasivo(null, txtError.Replace("error|", ""));
                }

                return txtError;
            }
            else
            {
                throw new ApplicationException(txtError);
            }
        }

        /// <summary>
        /// resultado here is the total record count, the number that the row count returned by
        /// f_str_estadoDescarga is compared against.
        /// </summary>
        private string fp_str_respuestaIniciar(int p_int_cantidadRegistros, string keyGen)
        {
            return new JObject { { "resultado", p_int_cantidadRegistros.ToString() }, { "detalle", "Inicia proceso" }, { "keyGen", keyGen } }.ToString();
        }

        /// <summary>
        /// Zips temp\&lt;dir&gt; into &lt;dir&gt;.zip beside it, including log.xml.
        /// ZipFile.CreateFromDirectory throws if that zip already exists.
        /// </summary>
        private void sp_finalizarRegistroReporteMasivo(string p_str_dir)
        {
            var _path = WebConfigurationManager.AppSettings["ubicacionSitioPrincipal"] + "/archivos/temp/" + p_str_dir;
            // sin registros no se creó la carpeta: el zip sale vacío
            Directory.CreateDirectory(_path);
            ZipFile.CreateFromDirectory(_path, _path + ".zip");
            
        }

        #endregion

        /// <summary>
        /// Recomputes stored attachment sizes and returns a plain ok response with id 0.
        /// </summary>
        public JObject f_job_calcularTamanoAdjuntos()
        {
            FabricaArchivo.f_obj_obtenerArchivo().f_calcularTamanoArchivos();
            return m_miscelaneaWS.f_job_armarRespuesta(null, "ok|", 0);
        }

        public JObject f_job_obtenerTextoRecurso(string p_str_archivo, string p_str_key)
        {
            string texto = samcore.Aplicacion.f_str_textoRecurso(p_str_archivo, p_str_key);
            // Builds a success response from f_job_armarRespuestaExitosa and adds the resource
            // text to it.
            var job = Miscelanea.MiscelaneaWS.f_job_armarRespuestaExitosa("");
            job.Add("textoRecurso", texto);
            return job;
        }

        /// <summary>
        /// Returns every key/value pair of a resource file as objects whose property names are
        /// m_str_key and m_str_valor.
        /// </summary>
        public JObject f_job_obtenerRecursosXArchivo(string p_str_archivo)
        {
            JArray recursos =
                JArray.FromObject(samcore.Aplicacion.f_ien_obtenerTextosRecursoXArchivo(p_str_archivo).Select(recurso =>
                    new { recurso.m_str_key, recurso.m_str_valor }));
            var job = Miscelanea.MiscelaneaWS.f_job_armarRespuestaExitosa("");
            job.Add("recursos", recursos);
            return job;
        }

        /// <summary>
        /// Lists the files attached to one record of a table. .Result blocks until the file list is
        /// ready, and p_str_id must parse as an int or int.Parse throws FormatException.
        /// </summary>
        public JObject f_job_obtenerAdjuntosXtabla(string p_str_tabla, string p_str_id)
        {
            IArchivo adjuntos =
                FabricaArchivo.f_obj_obtenerArchivo(m_int_idUsuario, m_str_eid, m_str_uid);

            // The file component needs the local root and the public site URL to locate files and
            // build their URLs.
            adjuntos.PathSammweb = System.Configuration.ConfigurationManager.AppSettings["ubicacionSitioPrincipal"];
            adjuntos.UriSammweb = System.Configuration.ConfigurationManager.AppSettings["sitioSammWeb"];

            var listFiles = adjuntos.f_lst_obtenerArchivosXTablaAsync(p_str_tabla, p_str_id).Result;

            var job = MiscelaneaWS.f_job_definirRespuesta(null, "ok|", int.Parse(p_str_id));
            job.Add("archivos", JArray.FromObject(listFiles.Select(x =>
                new { x.Nombre, x.Url, x.Descripcion, x.TipoArchivo })));
            return job;
        }

        /// <summary>
        /// Validacion y creacion del zip para los logs
        /// </summary>
        /// <param name="p_str_path"></param>
        /// <param name="fechaCompresion"></param>
        public void f_vd_logComprimir(string p_str_path, string fechaCompresion)
        {
            try
            {
                // All three working folders sit under plantillas in the given base path.
                string startPath = p_str_path + "\\plantillas\\logs";
                string finalPath = p_str_path + "\\plantillas\\ziplogs";
                // The name has minute precision and a culture-dependent month name. Two runs in
                // the same minute produce the same name, and creating the zip then throws.
                string namePath = p_str_path + "\\plantillas\\ziplogs\\f_str_" + DateTime.Now.ToString("dd MMMM yyyy HH mm") + ".zip";
                string dateTimePath = p_str_path + "\\plantillas\\datelogs";

                string[] fileList = Directory.GetFiles(startPath);
                string[] directoryList = Directory.GetDirectories(startPath);

                f_vd_comprimirLogs(startPath, finalPath, namePath, dateTimePath, fechaCompresion, fileList, directoryList);
            }
            catch (Exception exc)
            {
                // Only the message is kept; the original exception type and stack trace are
                // replaced.
                throw new Exception(exc.Message);
            }
        }

        /// <summary>
        /// Comprime los logs que tienen la fecha mayor a la ingresada.
        /// </summary>
        /// <param name="startPath"></param>
        /// <param name="finalPath"></param>
        /// <param name="namePath"></param>
        /// <param name="dateTimePath"></param>
        /// <param name="fechaCompresion"></param>
        /// <param name="fileList"></param>
        /// <param name="directoryList"></param>
        private void f_vd_comprimirLogs(string startPath, string finalPath, string namePath, string dateTimePath, string fechaCompresion,
            string[] fileList, string[] directoryList)
        {
            string pathLogs = "";

            // Parsed with the current culture. An unparsable date throws before any folder is
            // created.
            DateTime fechaComp = DateTime.Parse(fechaCompresion);

            //Crea los directorios necesarios para procesar los logs
            if (!Directory.Exists(finalPath))
            {
                Directory.CreateDirectory(finalPath);
            }
            if (!Directory.Exists(dateTimePath))
            {
                Directory.CreateDirectory(dateTimePath);
            }

            try
            {
                //elimina los archivos para poder generar los logs limpios.
                eliminarLogs(dateTimePath);

                // Looks only one level into subfolders. Files newer than the date are moved into
                // datelogs\<subfolder name>.
                foreach (string fileLog in directoryList)
                {
                    foreach (string subFileLog in Directory.GetFiles(fileLog))
                    {
                        var parentFolder = Path.GetFileName(Path.GetDirectoryName(subFileLog));
                        var fileName = Path.GetFileName(subFileLog);
                        // GetLastWriteTime also works on file paths. Only files written strictly
                        // after the given date are moved.
                        if (Directory.GetLastWriteTime(subFileLog) > fechaComp)
                        {
                            pathLogs = dateTimePath + "\\" + parentFolder;
                            Directory.CreateDirectory(pathLogs);
                            var filePath = pathLogs + "\\" + fileName;
                            File.Move(subFileLog, filePath);

                        }
                    }

                }

                foreach (string fileUnitLog in fileList)
                {
                    string nameFile = Path.GetFileName(fileUnitLog);

                    if (Directory.GetLastWriteTime(fileUnitLog) > fechaComp)
                    {
                        pathLogs = dateTimePath;
                        // A top-level file is skipped when a file with the same name is already in
                        // datelogs, so it stays in logs.
                        if (!File.Exists(pathLogs + "\\" + nameFile))
                            File.Move(fileUnitLog, pathLogs + "\\" + nameFile);
                    }
                }

                // Files were moved, not copied, so after this zip and the cleanup below they exist
                // only inside the zip.
                ZipFile.CreateFromDirectory(dateTimePath, namePath);

                eliminarLogs(dateTimePath);
            }
            catch (Exception exc)
            {
                // throw exc restarts the stack trace at this line.
                throw exc;
            }
        }

        /// <summary>
        /// Elimina todos los archivos que hay en los directorios dados.
        /// </summary>
        /// <param name="dateTimePath"></param>
        private void eliminarLogs(string dateTimePath)
        {
            // Deletes the files and, recursively, the subfolders of the given folder, but keeps
            // the folder itself.
            string[] directoryList = Directory.GetDirectories(dateTimePath);
            foreach (string file in Directory.GetFiles(dateTimePath))
            {
                File.Delete(file);
            }

            foreach (string folder in directoryList)
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Deletes the top-level files in archivos\temp, including background-job zips, and the
        /// files directly inside each subfolder. The subfolders and anything nested deeper remain.
        /// After this, f_str_estadoDescarga finds no zip for earlier jobs.
        /// </summary>
        public void f_vd_eliminarTemp()
        {
            string tempPath = System.Configuration.ConfigurationManager.AppSettings["ubicacionSitioPrincipal"] +
                              "\\archivos\\temp";

            string[] fileList = Directory.GetFiles(tempPath);
            string[] directoryList = Directory.GetDirectories(tempPath);
            foreach (string file in fileList)
            {
                File.Delete(file);
            }

            foreach (string folder in directoryList)
            {
                string[] subFileList = Directory.GetFiles(folder);
                foreach (string subFile in subFileList)
                {
                    File.Delete(subFile);
                }
            }
        }

        /// <summary>
        /// Reports background-job progress for keyGen. descarga is the public zip URL once the zip
        /// exists, otherwise null, and resultado is the number of rows in log.xml. For example, a
        /// job started with resultado "10" that now shows "4" and a null descarga has processed 4
        /// records.
        /// </summary>
        public string f_str_estadoDescarga(string keyGen)
        {
            string download = WebConfigurationManager.AppSettings["ubicacionSitioPrincipal"] + "/archivos/temp/" +
                              keyGen + ".zip";
            string log = WebConfigurationManager.AppSettings["ubicacionSitioPrincipal"] + "/archivos/temp/" +
                         keyGen + "/log.xml";
            string downSitio = WebConfigurationManager.AppSettings["sitioSammWeb"] + "/archivos/temp/" +
                               keyGen + ".zip";
            DataSet dsLog = new DataSet();
            // Reads through xmlSR so the log file is closed again right away while the background
            // job keeps rewriting it.
            if (File.Exists(log))
            {
                dsLog.ReadXml(xmlSR(log), XmlReadMode.Auto);
            }

            return new JObject
            {
                {
                    "descarga",
                    File.Exists(download) ? downSitio : null
                },
                {
                     "resultado",
                     dsLog.Tables.Count == 1 ? dsLog.Tables[0].Rows.Count.ToString() : null
                }
            }.ToString();
        }
    }
}
