/*
 * Connects documents to external services through classes derived from SistemaIntegrar. In each
 * class, f_enviarInformacion sends the data and f_manejarRespuesta reads what that send left
 * behind, so the response step must follow the send. AsistenciaWelvelio_SELVIRO builds JSON from
 * the dataset tables and posts it itself, keeping the reply or a "Fallo al" text in
 * m_str_resultadoEnvioDatos. From that text it takes the case and authorization numbers, sets the
 * document to NUEXITOSO or FALLOCSIAB, and resends an OT once when allowed. Ciber sends the first
 * row of a table as parameters and passes the devices in the reply to Equipo. Dynamics and
 * Generico read the reply through m_webService and, for the cambioestado point, hand it to the
 * base state-change handling.
 */
using Controllers.Mantenimiento;
using Equipo = Controllers.Mantenimiento.Equipo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using samcore;
using samm_logica;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using capadatos.samm_datos;

namespace Controllers.Clientes.Sincronizacion
{
    /// <summary>
    /// Keeps the dataset between the send and the response handling, so that a failed OT can be
    /// resent from f_bol_reintentoPermitido.
    /// </summary>
    public class AsistenciaWelvelio_SELVIRO : SistemaIntegrar
    {
        /// <summary>
        /// Caps resends at one per instance; a_int_reintetos is only ever incremented, so a later
        /// failure on the same instance goes straight to FALLOCSIAB.
        /// </summary>
        const int a_int_reintetosPermitidos = 1;

        /// <summary>
        /// Kept for f_bol_reintentoPermitido, which resends this same dataset and checks whether it
        /// is a guarantee.
        /// </summary>
        private DataSet a_dts_datos { get; set; }
        private int a_int_reintetos { get; set; }

        public AsistenciaWelvelio_SELVIRO(int p_int_idUsuario, string p_str_eid, string p_str_uid, string p_str_usuario, string p_str_clave, string p_str_urlConsumir, int p_int_idObjetoSAMM) : base(p_int_idUsuario, p_str_eid, p_str_uid, p_str_usuario, p_str_clave, p_str_urlConsumir, p_int_idObjetoSAMM)
        {
        }

        /// <summary>
        /// Posts the JSON to m_str_urlConsumir and leaves the reply body, or a failure text, in
        /// m_str_resultadoEnvioDatos for f_manejarRespuesta.
        /// </summary>
        public override void f_enviarInformacion(DataSet p_dts_datos)
        {
            a_dts_datos = p_dts_datos;

            // A dataset with zero or one table sends nothing and writes no log, leaving
            // m_str_resultadoEnvioDatos as it was; f_manejarRespuesta then works on whatever that
            // field already held.
            if (p_dts_datos.Tables.Count <= 1)
                return;

            // Two tables give a JSON array holding one guarantee object; three or more give a
            // single object. This runs outside the try below, so a failure while building
            // propagates to the caller instead of becoming a "Fallo al" result.
            string t_str_bodyRequest = f_jtk_armarJSON(p_dts_datos).ToString();

            // Line breaks are removed so the logged request stays on one line.
            f_generarLog("logEnvJSON_SELVIRO", t_str_bodyRequest.Replace("\r\n", string.Empty));

            //Create a request
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(m_str_urlConsumir);

                httpWebRequest.Method = "POST";


                //Encode and write data
                byte[] data = UTF8Encoding.UTF8.GetBytes(t_str_bodyRequest);

                //Proper header
                httpWebRequest.ContentType = "application/json; charset=utf-8";
                // The length must be the UTF-8 byte count, not the string length: "ñ" is one
                // character but two bytes.
                httpWebRequest.ContentLength = data.Length;

                using System.IO.Stream stream = httpWebRequest.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();

                //Response  
                using WebResponse response = httpWebRequest.GetResponse();

                //Debug
                Console.WriteLine(((HttpWebResponse)response).StatusDescription);

                using (Stream responseStream = response.GetResponseStream())
                {
                    var reader = new System.IO.StreamReader(responseStream);
                    // A non-success HTTP status throws WebException instead of reaching here, so
                    // only successful bodies are stored on this path.
                    m_str_resultadoEnvioDatos = reader.ReadToEnd();
                }

                response.Close();
            }
            catch (WebException webEx)
            {
                // Every failure text starts with "Fallo al ", which f_manejarRespuesta uses to
                // detect failures. The part after "|" carries the server body (when there is one)
                // and the request, so JSON returned by the server can still be cut out between
                // brackets.
                if (webEx.Response != null)
                {
                    using WebResponse errorResponse = webEx.Response;
                    using var readStream = new StreamReader(errorResponse.GetResponseStream());
                    var bodyResponse = readStream.ReadToEnd();
                    var errorText = "mensaje: " + webEx.Message + "; statusCode: " + webEx.Status.ToString() + "; bodyResponse: " + bodyResponse + "; bodyRequest: " + t_str_bodyRequest;
                    m_str_resultadoEnvioDatos = "Fallo al consumir el WS de SELVIRO|" + errorText;
                }
                else
                {
                    m_str_resultadoEnvioDatos = "Fallo al consumir el  WS de SELVIRO|" + webEx.Message + "; bodyRequest: " + t_str_bodyRequest;
                }

            }
            catch (Exception t_obj_exception)
            {
                m_str_resultadoEnvioDatos = "Fallo al armar consumo WS de SELVIRO|" + t_obj_exception.Message + "; bodyRequest: " + t_str_bodyRequest;
            }

            f_generarLog("logRespJSON_SELVIRO", m_str_resultadoEnvioDatos);
        }

        /// <summary>
        /// Turns m_str_resultadoEnvioDatos into a document state. Success (code 200, or 985 with
        /// the already-created message) writes the authorization and case numbers into the document
        /// code and sets NUEXITOSO. Anything else may trigger one resend, otherwise it sets
        /// FALLOCSIAB.
        /// </summary>
        public override void f_manejarRespuesta(int p_int_idPuntoIntegracion)
        {
            base.f_manejarRespuesta(p_int_idPuntoIntegracion);

            doc_documento t_obj_documentoInfo = new doc_documento(m_int_idObjetoSAMM, m_int_idUsuario);
            FabricaDocumentos.obtenerDocumentoServicio(m_int_idUsuario, m_str_eid, m_str_uid);

            JObject t_obj_respuesta = null;
            string t_str_tipoEstado;

            try
            {
                // A reply that is a JSON object parses directly; anything else, including the
                // "Fallo al" texts, is searched for JSON between the first "[" and the last "]".
                if (m_str_resultadoEnvioDatos.Trim().StartsWith("{"))
                {
                    t_obj_respuesta = JObject.Parse(m_str_resultadoEnvioDatos);
                }
                else
                {
                    string t_str_respActualizacionCaso = m_str_resultadoEnvioDatos;
                    // For "...bodyResponse: [{"code":"500"}]; bodyRequest: {"a":1}" this cut keeps
                    // {"code":"500"}]; bodyRequest: {"a":1}, and the next line trims at the last
                    // "]" to leave {"code":"500"}. With no "[" at all, LastIndexOf returns -1, so
                    // Substring throws and the catch below takes over.
                    t_str_respActualizacionCaso = t_str_respActualizacionCaso.Substring(
                        t_str_respActualizacionCaso.IndexOf("[") + 1,
                        t_str_respActualizacionCaso.Length - t_str_respActualizacionCaso.IndexOf("[") - 1);

                    t_str_respActualizacionCaso = t_str_respActualizacionCaso.Substring(0, t_str_respActualizacionCaso.LastIndexOf("]"));
                    t_obj_respuesta = JObject.Parse(t_str_respActualizacionCaso);
                }
            }
            catch (Exception ex)
            {
                // A parse failure can still trigger the single resend; when it does, the nested
                // call has already set the state, so this call stops.
                if (f_bol_reintentoPermitido(p_int_idPuntoIntegracion, t_obj_documentoInfo))
                    return;

                // A failure text with no JSON in it goes on to FALLOCSIAB below.
                if (m_str_resultadoEnvioDatos?.StartsWith("Fallo al ") != true)
                    throw new Exception("Error interprete SELVIRO. " + ex.Message);
                // An empty object leaves resCodigo empty, so the failure branch below is taken.
                t_obj_respuesta = new JObject();
            }

            // Some replies wrap the payload in objectResponse; the inner object replaces the outer
            // one, so code, message and servicios are read from it.
            if (t_obj_respuesta["objectResponse"] != null)
                t_obj_respuesta = JObject.Parse(t_obj_respuesta["objectResponse"].ToString());

            string resCodigo = t_obj_respuesta["code"] != null ? t_obj_respuesta["code"].ToString() : "";

            // Code 985 alone is not enough: the message must also hold all three phrases checked
            // by f_bol_esCasoYaCreado, meaning the case already exists, which counts as success.
            bool t_bol_ocCreada = resCodigo == "985" && f_bol_esCasoYaCreado(t_obj_respuesta["message"].ToString());

            // A "Fallo al" result counts as a failure even when the embedded JSON holds code 200.
            if (m_str_resultadoEnvioDatos.StartsWith("Fallo al ") || !(resCodigo == "200" || t_bol_ocCreada))
            {
                if (f_bol_reintentoPermitido(p_int_idPuntoIntegracion, t_obj_documentoInfo))
                    return;

                t_str_tipoEstado = "FALLOCSIAB";
            }
            else
            {
                string t_str_numeroAutorizacion = "";
                string t_str_numeroCaso = "";

                if (t_bol_ocCreada)
                {
                    // For the message "...un  caso: 123 y numero de autorizacion: 456 para este
                    // numero de OT: 789", the authorization is " 456 " and the case " 123 ", which
                    // give the code 456-123 after trimming.
                    t_str_numeroAutorizacion = f_str_buscarValor(t_obj_respuesta["message"].ToString(), "autorizacion:", "para").Trim();
                    t_str_numeroCaso = f_str_buscarValor(t_obj_respuesta["message"].ToString(), "caso:", "y numero").Trim();
                }
                else if (t_obj_respuesta["servicios"] != null)
                {
                    // The case number comes from numCaso and the authorization from the first
                    // element of servicios.
                    t_str_numeroCaso = t_obj_respuesta["numCaso"].ToString();
                    t_str_numeroAutorizacion = JArray.Parse(t_obj_respuesta["servicios"].ToString())[0]["numAutorizacion"].ToString();
                }

                // If neither branch above applied, both parts stay empty and the code becomes "-".
                t_obj_documentoInfo.a_str_documento_codigo = t_str_numeroAutorizacion + "-" + t_str_numeroCaso;
                t_obj_documentoInfo.f_strActualizar();
                t_str_tipoEstado = "NUEXITOSO";
            }

            // The state id is looked up by its code for this document type, and the response text
            // goes along with the state change.
            int t_int_estado = samm_logica.Documento.f_int_estadoDocumento(t_str_tipoEstado, t_obj_documentoInfo.a_int_id_tipodocumento(), m_str_eid);
            string t_str_error = new samm_logica.Documento().f_str_cambiarEstadoDocumento(ref t_obj_documentoInfo, t_int_estado, m_str_eid, m_str_uid, m_int_idUsuario, m_str_eid, m_str_eid, m_str_resultadoEnvioDatos);

            // A non-empty text from the state change is raised as an exception prefixed with
            // "error|".
            if (t_str_error != "")
                throw new System.ApplicationException("error|" + t_str_error);
        }

        /// <summary>
        /// Allows one resend, only for OT documents outside the guarantee flow whose OT has no
        /// parent contract. The counter rises before the contract check, so an OT with a contract
        /// also uses up the single attempt.
        /// </summary>
        private bool f_bol_reintentoPermitido(int p_int_idPuntoIntegracion, doc_documento p_obj_documento)
        {
            bool t_bol_esGarantia = f_bol_esGarantia(a_dts_datos);
            if (!t_bol_esGarantia &&
                a_int_reintetos < a_int_reintetosPermitidos &&
                p_obj_documento.a_int_id_tipodocumento() == (int)enu_tipoDocumento.ot)
            {
                a_int_reintetos++;
                // "as int?" gives null for DBNull or for a value that is not a boxed int, and the
                // null-conditional gives null when no table comes back; each of these counts as no
                // parent contract below.
                int? t_int_contratoPadre = doc_documento_ot.f_dttdoc_documento_otes($"id = {p_obj_documento.a_int_id}", "", "id_contrato", m_str_eid)?.Rows[0]["id_contrato"] as int?;

                if (t_int_contratoPadre.GetValueOrDefault() == 0)
                {
                    // Resends the stored dataset and handles the new reply recursively. The
                    // counter now equals the limit, so a second failure in the nested call gets
                    // false here and ends in FALLOCSIAB.
                    f_enviarInformacion(a_dts_datos);
                    f_manejarRespuesta(p_int_idPuntoIntegracion);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when all three fragments appear; the first fragment has two spaces before
        /// "caso:", so the server text must match that exactly.
        /// </summary>
        private bool f_bol_esCasoYaCreado(string p_str_mensaje)
        {
            const string mensaje1 = "Error actualizando el numero de OT, ya se encuentra un  caso:";
            const string mensaje2 = "y numero de autorizacion:";
            const string mensaje3 = "para este numero de OT:";

            bool t_bol_mensaje1 = p_str_mensaje.Contains(mensaje1);
            bool t_bol_mensaje2 = p_str_mensaje.Contains(mensaje2);
            bool t_bol_mensaje3 = p_str_mensaje.Contains(mensaje3);

            return t_bol_mensaje1 && t_bol_mensaje2 && t_bol_mensaje3;
        }

        /// <summary>
        /// Returns the text between the end of the first start key and the first end key, or ""
        /// when the end key's first occurrence is not after the start key's end. The end key is
        /// searched from the beginning of the text, not from the start key.
        /// </summary>
        private string f_str_buscarValor(string p_str_texto, string p_str_claveInicio, string p_str_claveFin)
        {
            int t_int_indiceInicio = p_str_texto.IndexOf(p_str_claveInicio);
            int t_int_indiceFin = p_str_texto.IndexOf(p_str_claveFin);

            t_int_indiceInicio += p_str_claveInicio.Length;

            return t_int_indiceFin > t_int_indiceInicio ? p_str_texto.Substring(t_int_indiceInicio, t_int_indiceFin - t_int_indiceInicio) : "";
        }

        /// <summary>
        /// Flattens the first table into top-level properties, then adds either the guarantee
        /// section or the case sections.
        /// </summary>
        private JToken f_jtk_armarJSON(DataSet p_dts_datos)
        {
            //****Informacion principal
            JObject t_jpr_guia = new JObject();

            // JObject.Add throws on a repeated property name, so the first table is expected to
            // hold a single row; a second row would add the same names again.
            foreach (DataRow t_dtr_datos in p_dts_datos.Tables[0].Rows)
            {
                foreach (DataColumn t_dtc_dato in p_dts_datos.Tables[0].Columns)
                    t_jpr_guia.Add(f_jpt_valorDato(t_dtc_dato, t_dtr_datos));

                if (f_bol_esGarantia(p_dts_datos))
                {
                    f_armarJSONGarantia(ref t_jpr_guia, p_dts_datos);
                    // The guarantee payload is sent as an array holding the single object.
                    return new JArray(t_jpr_guia);
                }

                // f_armarJSONInsertarCasos reads tables 1 through 4, so a dataset taking this path
                // needs at least five tables.
                if (p_dts_datos.Tables.Count > 2)
                    f_armarJSONInsertarCasos(ref t_jpr_guia, p_dts_datos);
            }

            return t_jpr_guia;
        }

        /// <summary>
        /// The table count alone marks the guarantee flow: exactly two tables.
        /// </summary>
        private bool f_bol_esGarantia(DataSet p_dts_datos)
        {
            return p_dts_datos.Tables.Count == 2;
        }

        private void f_armarJSONGarantia(ref JObject p_job_principal, DataSet p_dts_datos)
        {
            JObject t_job_datosGarantia = new JObject();
            DataTable t_dtt_datosGarantia = p_dts_datos.Tables[1];

            // Only the first row of the second table is used; it is nested under that table's
            // name.
            foreach (DataColumn t_dtc_dato in t_dtt_datosGarantia.Columns)
                t_job_datosGarantia.Add(f_jpt_valorDato(t_dtc_dato, t_dtt_datosGarantia.Rows[0]));

            p_job_principal.Add(t_dtt_datosGarantia.TableName, t_job_datosGarantia);
        }

        /// <summary>
        /// Builds three sections, each named after its table: table 2's first row as an object,
        /// table 1's rows as case objects, and table 3's cells as an array.
        /// </summary>
        private void f_armarJSONInsertarCasos(ref JObject p_job_principal, DataSet p_dts_datos)
        {
            //ot
            JObject t_job_ot = new JObject();

            foreach (DataColumn t_dtc_dato in p_dts_datos.Tables[2].Columns)
                t_job_ot.Add(f_jpt_valorDato(t_dtc_dato, p_dts_datos.Tables[2].Rows[0]));

            p_job_principal.Add(p_dts_datos.Tables[2].TableName, t_job_ot);


            //caso.
            JArray t_arr_casonuevoset = new JArray();

            foreach (DataRow t_dtr_datos in p_dts_datos.Tables[1].Rows)
            {
                //caso
                JObject t_job_caso = new JObject();

                foreach (DataColumn t_dtc_dato in p_dts_datos.Tables[1].Columns)
                    t_job_caso.Add(f_jpt_valorDato(t_dtc_dato, t_dtr_datos));

                //orden trabajo
                JArray t_arr_casonuevoordentrabajoset = new JArray();

                // Every case gets the same list built from table 4, and each cell becomes its own
                // one-property object, so 2 rows by 3 columns give 6 objects, not 2 objects of 3
                // properties.
                foreach (DataRow t_dtr_datos2 in p_dts_datos.Tables[4].Rows)
                {
                    foreach (DataColumn t_dtc_dato in p_dts_datos.Tables[4].Columns)
                    {
                        JObject t_job_casonuevoordentrabajo = new JObject();
                        t_job_casonuevoordentrabajo.Add(f_jpt_valorDato(t_dtc_dato, t_dtr_datos2));
                        t_arr_casonuevoordentrabajoset.Add(t_job_casonuevoordentrabajo);
                    }
                }

                t_job_caso.Add(p_dts_datos.Tables[4].TableName, t_arr_casonuevoordentrabajoset);
                t_arr_casonuevoset.Add(t_job_caso);
            }

            p_job_principal.Add(p_dts_datos.Tables[1].TableName, t_arr_casonuevoset);

            //efiencia

            JArray t_arr_efiencia = new JArray();
            // Table 3 is flattened the same way, one object per cell.
            foreach (DataRow t_dtr_datos in p_dts_datos.Tables[3].Rows)
            {
                foreach (DataColumn t_dtc_dato in p_dts_datos.Tables[3].Columns)
                {
                    JObject t_job_eficiencia = new JObject();
                    t_job_eficiencia.Add(f_jpt_valorDato(t_dtc_dato, t_dtr_datos));
                    t_arr_efiencia.Add(t_job_eficiencia);
                }
            }

            p_job_principal.Add(p_dts_datos.Tables[3].TableName, t_arr_efiencia);
        }

        /// <summary>
        /// Boolean, Double, Int64 and DateTime values are parsed back from their text to become
        /// typed JSON values. Every other type, such as Int32 or Decimal, is sent as a string, so
        /// an Int32 column holding 5 goes out as "5". ToString and Parse both use the current
        /// culture, so the round-trip matches.
        /// </summary>
        public override JProperty f_jpt_valorDato(DataColumn p_dtc_dato, DataRow p_dtr_valor)
        {
            // A DBNull value turns into an empty string here, and is sent as that string whatever the column's type.
            string t_str_valorDato = p_dtr_valor[p_dtc_dato.ColumnName].ToString();

            switch (p_dtr_valor.IsNull(p_dtc_dato.ColumnName) ? TypeCode.DBNull : Type.GetTypeCode(p_dtc_dato.DataType))
            {
                case TypeCode.Boolean: return new JProperty(p_dtc_dato.ColumnName, bool.Parse(t_str_valorDato));
                case TypeCode.Double: return new JProperty(p_dtc_dato.ColumnName, double.Parse(t_str_valorDato));
                case TypeCode.Int64: return new JProperty(p_dtc_dato.ColumnName, long.Parse(t_str_valorDato));
                case TypeCode.DateTime: return new JProperty(p_dtc_dato.ColumnName, DateTime.Parse(t_str_valorDato));
                default: return new JProperty(p_dtc_dato.ColumnName, t_str_valorDato);
            }
        }
    }

    /// <summary>
    /// Chooses a path by the integration point code loaded at construction. Both supported codes
    /// send the first row of the table named after the integration point, then turn the reply into
    /// device data for Equipo.f_str_crearEquiposCiber.
    /// </summary>
    public class Ciber : SistemaIntegrar
    {
        private readonly syn_puntoIntegracion a_obj_puntoIntegracion;
        private const string GET_EQUIPOS_AND_UPDATE_ATRIBUTOS = "get_equipos_and_update_atributos";
        private const string GET_ALL_EQUIPOS = "get_all_equipos";
        private DataSet a_dts_datos { get; set; }

        public Ciber(syn_sistemaIntegrar p_obj_sistemaIntegrar, int p_int_idUsuario, string p_str_eid, string p_str_uid, string p_str_urlConsumir, int p_int_idObjetoSAMM, string p_str_metodo, int p_int_idPuntoIntegracion)
            : base(p_obj_sistemaIntegrar, p_int_idUsuario, p_str_eid, p_str_uid, p_str_urlConsumir, p_int_idObjetoSAMM, p_str_metodo, p_int_idPuntoIntegracion)
        {
            a_obj_puntoIntegracion = new syn_puntoIntegracion(p_int_idPuntoIntegracion, p_int_idUsuario);
        }

        public override void f_enviarInformacion(DataSet p_dts_datos)
        {
            a_dts_datos = p_dts_datos;

            // Codes are compared in lower case; any other code sends nothing.
            switch (a_obj_puntoIntegracion.a_str_puntoIntegracion_codigo.ToLower())
            {
                case GET_EQUIPOS_AND_UPDATE_ATRIBUTOS: f_obtenerEquipos_enviar(); break;
                case GET_ALL_EQUIPOS: f_obtenerTodosEquipos_enviar(); break;
            }
        }

        public override void f_manejarRespuesta(int p_int_idPuntoIntegracion)
        {
            string t_str_respuestaManejo = string.Empty;

            // Without a successful call and a non-blank body, nothing is handled and an empty text
            // is logged.
            if (m_webService.m_bol_consumoExitoso && !string.IsNullOrWhiteSpace(m_webService.m_str_bodyResponse))
            {
                switch (a_obj_puntoIntegracion.a_str_puntoIntegracion_codigo.ToLower())
                {
                    case GET_EQUIPOS_AND_UPDATE_ATRIBUTOS: t_str_respuestaManejo = f_obtenerEquipo_manejoResp(); break;
                    case GET_ALL_EQUIPOS: t_str_respuestaManejo = f_obtenerTodosEquipos_manejoResp(); break;
                    default: t_str_respuestaManejo = "No tiene manejo"; break;
                }
            }

            f_generarLog("logManejoResp_" + m_obj_sistemaIntegrar.a_str_sistemaIntegrar_codigo, t_str_respuestaManejo);
        }

        #region f_obtenerEquipos_enviar | f_obtenerEquipo_manejoResp
        private void f_obtenerEquipos_enviar()
        {
            IDictionary<string, string> t_parametersDictionary = new Dictionary<string, string>();

            // The table is found by the integration point name, not its code. Only its first row
            // is read, each column becoming a parameter whose value is taken as text, with DBNull
            // becoming "".
            var t_dttFkAtributo = a_dts_datos.Tables[a_obj_puntoIntegracion.a_str_puntoIntegracion];

            foreach (DataColumn column in t_dttFkAtributo.Columns)
            {
                t_parametersDictionary.Add(column.ColumnName, t_dttFkAtributo.Rows[0][column.ColumnName].ToString());
            }

            // Calls the base overload that takes a string and parameters, not this class's DataSet
            // override.
            f_enviarInformacion(String.Empty, t_parametersDictionary);
        }

        private string f_obtenerEquipo_manejoResp()
        {
            // Each attribute of every asset becomes one entry under the single key slcid, so two
            // assets with three attributes each give six entries.
            var t_obj_assetDetail = JsonConvert.DeserializeObject<CiberModels.AssetDetail>(m_webService.m_str_bodyResponse);

            var model = new
            {
                atributosActualizados = new List<object>{
                        new
                        {
                            llave = t_obj_assetDetail.slcid,
                            valor = t_obj_assetDetail.assets.SelectMany(
                                x => x.attributes.Select(atributo => new
                                {
                                    valor = atributo.attributeValue,
                                    codigoAtributo = atributo.attributeName.ToString(),
                                    codigoIdentificadorEquipo = t_obj_assetDetail.slcid.ToString()
                                })
                            )
                        }
                    }
            };

            // The text returned by Equipo is what f_manejarRespuesta logs.
            return new Equipo(m_int_idUsuario, m_str_eid, m_str_uid).f_str_crearEquiposCiber(JsonConvert.SerializeObject(model));
        }
        #endregion

        #region f_obtenerTodosEquipos_enviar | f_obtenerTodosEquipos_manejoResp
        /// <summary>
        /// Builds the parameters the same way as f_obtenerEquipos_enviar; only the reply handling
        /// differs.
        /// </summary>
        private void f_obtenerTodosEquipos_enviar()
        {
            IDictionary<string, string> t_parametersDictionary = new Dictionary<string, string>();

            var t_dttFkAtributo = a_dts_datos.Tables[a_obj_puntoIntegracion.a_str_puntoIntegracion];

            foreach (DataColumn column in t_dttFkAtributo.Columns)
            {
                t_parametersDictionary.Add(column.ColumnName, t_dttFkAtributo.Rows[0][column.ColumnName].ToString());
            }

            f_enviarInformacion(String.Empty, t_parametersDictionary);
        }

        private string f_obtenerTodosEquipos_manejoResp()
        {
            // Devices reporting "N/A" as their connection date get this fixed date, written in the
            // current culture's format.
            DateTime t_obj_fechaDefecto = new DateTime(1900, 1, 1);

            // The device list is read from data.allslcslist, and every device is typed LUMINARIA.
            var equipos = JsonConvert.DeserializeObject<CiberModels.AllslcslistData>(m_webService.m_str_bodyResponse).data.allslcslist;

            var model = new
            {
                values = equipos.Select(equipo => new
                {
                    codigoIdentificadorEquipo = equipo.slc_number,
                    codigo = equipo.slc_name,
                    direccion = equipo.address,
                    fechaConexion = equipo.connected_since == "N/A" ? t_obj_fechaDefecto.ToString() : equipo.connected_since,
                    codigoTipo = "LUMINARIA"
                })
            };

            return new Equipo(m_int_idUsuario, m_str_eid, m_str_uid).f_str_crearEquiposCiber(JsonConvert.SerializeObject(model));
        }
        #endregion
    }

    /// <summary>
    /// For the "dynamics" point, wraps the JSON built by the base under the first table's name; for
    /// "cambioestado", hands the web service reply to the base state-change handling.
    /// </summary>
    public class Dynamics : SistemaIntegrar
    {

        public Dynamics(syn_sistemaIntegrar p_obj_sistemaIntegrar, int p_int_idUsuario, string p_str_eid, string p_str_uid, string p_str_urlConsumir, int p_int_idObjetoSAMM, string p_str_metodo, int p_int_idPuntoIntegracion)
            : base(p_obj_sistemaIntegrar, p_int_idUsuario, p_str_eid, p_str_uid, p_str_urlConsumir, p_int_idObjetoSAMM, p_str_metodo, p_int_idPuntoIntegracion)
        {
        }

        public override void f_enviarInformacion(DataSet p_dts_datos)
        {
            ConsultaBD t_obj_consultaBD = new ConsultaBD();
            // The point code is read from syn_puntoIntegracion by the id kept in the base, not
            // from the dataset.
            String t_puntoIntegracion = t_obj_consultaBD.f_dtt_datosXtabla("syn_puntoIntegracion", $"id = {m_int_idPuntoIntegracion}", "puntoIntegracion_codigo", m_str_eid)?.Rows[0]["puntoIntegracion_codigo"]?.ToString();

            String dynamicsEnumId = "dynamics";

            if (t_puntoIntegracion.ToLower() == dynamicsEnumId) {
                // With a first table named T, the body becomes {"T": <dataset JSON>}; JToken.Parse
                // keeps it as JSON rather than a quoted string.
                JObject body = new JObject { { p_dts_datos.Tables[0].TableName, JToken.Parse(f_str_armarJSON(p_dts_datos)) } };
                f_enviarInformacion(body.ToString());
            } else {
                // Any other point uses the base DataSet send.
                base.f_enviarInformacion(p_dts_datos);
            }
        }

        public override void f_manejarRespuesta(int p_int_idPuntoIntegracion)
        {
            string t_str_respuestaManejo;

            // Uses the id held in the base rather than the parameter, and loads the point afresh
            // to read its code.
            if(new syn_puntoIntegracion(m_int_idPuntoIntegracion, m_int_idUsuario).a_str_puntoIntegracion_codigo.ToLower() == "cambioestado")
            {
                t_str_respuestaManejo = f_str_cambiarEstadoDocumento();
            } else {
                t_str_respuestaManejo = "No tiene manejo";
            }

            f_generarLog("logManejoResp_" + m_obj_sistemaIntegrar.a_str_sistemaIntegrar_codigo, t_str_respuestaManejo);
        }

        /// <summary>
        /// Copies the reply body into the shared result and lets the base change the document
        /// state. An exception is returned as its message, so f_manejarRespuesta logs it instead of
        /// throwing.
        /// </summary>
        private string f_str_cambiarEstadoDocumento()
        {
            try
            {
                m_str_resultadoEnvioDatos = m_webService.m_str_bodyResponse;
                f_manejarRespuestaEstadoDocumento(m_int_idPuntoIntegracion, m_webService.m_bol_consumoExitoso);

                return String.Empty;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }

    /// <summary>
    /// Only the response handling acts here: for "cambioestado", the reply body goes to the base
    /// state-change handling with the id passed to f_manejarRespuesta.
    /// </summary>
    public class Generico : SistemaIntegrar
    {
        /// <summary>
        /// Holds the id given to f_manejarRespuesta, so that f_str_cambiarEstadodocumento uses the
        /// caller's point id.
        /// </summary>
        private int a_int_idPuntoIntegracion { get; set; }

        public Generico(syn_sistemaIntegrar p_obj_sistemaIntegrar, int p_int_idUsuario, string p_str_eid, string p_str_uid, string p_str_urlConsumir, int p_int_idObjetoSAMM, string p_str_metodo, int p_int_idPuntoIntegracion)
            : base(p_obj_sistemaIntegrar, p_int_idUsuario, p_str_eid, p_str_uid, p_str_urlConsumir, p_int_idObjetoSAMM, p_str_metodo, p_int_idPuntoIntegracion)
        {
        }

        public void f_autenticar()
        {

        }

        public void f_enviarInformacion(DataSet p_dts_datos)
        {

        }

        public override void f_manejarRespuesta(int p_int_idPuntoIntegracion)
        {
            a_int_idPuntoIntegracion = p_int_idPuntoIntegracion;

            string t_str_respuestaManejo;

            if (new syn_puntoIntegracion(p_int_idPuntoIntegracion, m_int_idUsuario).a_str_puntoIntegracion_codigo.ToLower() == "cambioestado")
            {                
                t_str_respuestaManejo = f_str_cambiarEstadodocumento();
            }
            else
            {
                t_str_respuestaManejo = "No tiene manejo";
            }

            f_generarLog("logManejoResp_" + m_obj_sistemaIntegrar.a_str_sistemaIntegrar_codigo, t_str_respuestaManejo);
        }

        /// <summary>
        /// Errors come back as their message and are logged by the caller instead of propagating;
        /// an empty result means the state change ran.
        /// </summary>
        private string f_str_cambiarEstadodocumento()
        {
            try
            {
                m_str_resultadoEnvioDatos = m_webService.m_str_bodyResponse;

                f_manejarRespuestaEstadoDocumento(a_int_idPuntoIntegracion, m_webService.m_bol_consumoExitoso);

                return string.Empty;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }

}
