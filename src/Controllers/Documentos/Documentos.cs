/*
 * Exposes document operations as methods that take and return JSON text. Each creation method
 * reads an array of items under a document-type key and passes each item to a creator from
 * FabricaDocumentos. It collects one response object per item, built by the shared MiscelaneaWS
 * helper. Other methods turn DataSet and DataTable results into nested JSON, and the confirmation
 * method resolves each document reference before changing its state. The factory calls receive the
 * user id, eid and uid given to the constructor. The fields these methods check explicitly are
 * reported, when missing, as response objects whose message starts with "schema|", not as
 * exceptions.
 */
namespace Controllers.Documentos {
    using System;
    using System.Data;
    using System.Net;
    using System.Web;
    using BRIVINEX.Controllers.Clientes;
    using samcore;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using capadatos.samm_datos;
    using Controllers.Miscelanea;
    using BRIVINEX.Controllers.Utilities;
    using System.Web.UI;


    /// <summary>
    /// Holds the caller identity used for every factory call, plus one MiscelaneaWS helper that
    /// builds each per-item response and converts rows to JSON.
    /// </summary>
    public class Documentos : IDocumentos {

        /// <summary>
        /// Created once in the constructor with the same identity, so responses built here carry
        /// the caller's context.
        /// </summary>
        private IMiscelaneaWS a_miscelanea;

        /// <summary>
        /// The user id is forwarded to each factory and also used when rebuilding a work order
        /// after creation.
        /// </summary>
        public int m_int_idUsuario { get; set; }
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }

        /// <summary>
        /// Stores the identity before building a_miscelanea, because the helper is constructed from
        /// these three properties.
        /// </summary>
        public Documentos(int p_int_idUsuario, string p_str_eid, string p_str_uid) {
            this.m_int_idUsuario = p_int_idUsuario;
            this.m_str_eid = p_str_eid;
            this.m_str_uid = p_str_uid;
            a_miscelanea = new Controllers.Miscelanea.MiscelaneaWS(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid);
        }


        #region creacion de documentos
        /**
         * Método encargado de crear solicitudes.
         * POST http://api/api/documentos/crearSolicitud
         * @param p_str_request¡: Request con los datos de la solicitud a crear. 
         */
        public string f_str_crearSolicitud(String p_str_request) {
            // The request must contain a doc_documento_solicitud array; its text is parsed again
            // as a JArray, and each element must be a JSON object for the foreach cast.
            JObject request_objeto = JObject.Parse(p_str_request);
            String codigoDocumento, resultado;
            JArray array_json_resultado = new JArray();
            doc_documento_solicitud objeto_doc_documento_solicitud;
            foreach (JObject item in JArray.Parse(request_objeto.SelectToken("doc_documento_solicitud").ToString())) {
                // A new creator is obtained from the factory for each item. The returned string is
                // the per-item outcome, and the out object carries the stored document's id,
                // prefix and number.
                resultado = FabricaDocumentos.obtenerSolicitud(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid).f_str_crearSolicitud(item, out objeto_doc_documento_solicitud);
                // A documento_codigo sent by the client wins. Only when the key is absent is the
                // code rebuilt from the stored document, e.g. prefix "SOL" and number 15 give
                // "SOL-15".
                codigoDocumento = item["documento_codigo"]?.ToString() ?? objeto_doc_documento_solicitud.a_str_prefijo + "-" + objeto_doc_documento_solicitud.a_int_documento_numero;
                // One response object per input item, in input order, so the output array lines up
                // index by index with the request array.
                array_json_resultado.Add(a_miscelanea.f_job_armarRespuesta(codigoDocumento, resultado, objeto_doc_documento_solicitud.a_int_id));
            }
            return array_json_resultado.ToString();
        }


        /**
         * Método encargado de crear entradas.
         * POST http://api/api/documentos/crearEntrada
        * @param p_str_request: Request con los datos de la entrada a crear.
        */
        public string f_str_crearEntrada(String p_str_request) {
            // Reset to 0 at the start of each iteration, so a failed item never reports the
            // previous item's id.
            int idDocumento = 0;
            string codigoDocumento = "", resultado = "";

            JObject request_objeto = JObject.Parse(p_str_request);
            JArray array_json_resultado = new JArray();
            doc_documento_entrada objeto_doc_documento_entrada;

            foreach (JObject item in JArray.Parse(request_objeto.SelectToken("doc_documento_entrada").ToString())) {
                idDocumento = 0;
                resultado = FabricaDocumentos.obtenerEntrada(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid).f_str_crearEntrada(item, out objeto_doc_documento_entrada);
                idDocumento = objeto_doc_documento_entrada.a_int_id;
                // Unlike solicitudes and work orders, entries do not fall back to prefix-number:
                // without documento_codigo the code in the response is null.
                codigoDocumento = (item.SelectToken("documento_codigo") == null) ? null : item.SelectToken("documento_codigo").ToString();
                array_json_resultado.Add(a_miscelanea.f_job_armarRespuesta(codigoDocumento, resultado, idDocumento));
            }
            return array_json_resultado.ToString();
        }

        /**
         * Método encargado de crear salidas.
         * POST http://api/api/documentos/crearSalida
         * @param p_str_request: Request con los datos de la salida a crear.
         * */
        public string f_str_crearSalida(string p_str_request) {
            int idDocumento = 0;
            string codigoDocumento = "", resultado = "";

            JObject request_objeto = JObject.Parse(p_str_request);
            JArray array_json_resultado = new JArray();
            doc_documento_salida objeto_doc_documento_salida;

            // Same per-item pattern as entries, reading the doc_documento_salida array; the
            // response code is the client's documento_codigo or null.
            foreach (JObject item in JArray.Parse(request_objeto.SelectToken("doc_documento_salida").ToString())) {
                idDocumento = 0;
                resultado = FabricaDocumentos.obtenerDocumentoSalida(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid).f_str_crearSalida(item, out objeto_doc_documento_salida);
                idDocumento = objeto_doc_documento_salida.a_int_id;
                codigoDocumento = (item.SelectToken("documento_codigo") == null) ? null : item.SelectToken("documento_codigo").ToString();
                array_json_resultado.Add(a_miscelanea.f_job_armarRespuesta(codigoDocumento, resultado, idDocumento));
            }
            return array_json_resultado.ToString();
        }
        /**
        * Método encargado de crear gastos.
        * POST http://api/api/documentos/crearGasto
        * @param p_str_request: Request con los datos del gasto a crear.
        */
        public string f_str_crearGasto(string p_str_request) {
            int idDocumento = 0;
            string codigoDocumento = "", resultado = "";

            JObject request_objeto = JObject.Parse(p_str_request);
            JArray array_json_resultado = new JArray();
            doc_documento_gasto objeto_doc_documento_gasto;

            // Same per-item pattern over doc_documento_gasto; each item gets its own creator
            // instance from the factory.
            foreach (JObject item in JArray.Parse(request_objeto.SelectToken("doc_documento_gasto").ToString())) {
                idDocumento = 0;
                resultado = FabricaDocumentos.obtenerDocumentoGasto(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid).f_str_crearGasto(item, out objeto_doc_documento_gasto);
                idDocumento = objeto_doc_documento_gasto.a_int_id;
                codigoDocumento = (item.SelectToken("documento_codigo") == null) ? null : item.SelectToken("documento_codigo").ToString();
                array_json_resultado.Add(a_miscelanea.f_job_armarRespuesta(codigoDocumento, resultado, idDocumento));
            }
            return array_json_resultado.ToString();
        }

        /**
         * Método encargado de crear ordenes de trabajo.
         * POST http://api/api/documentos/crearOT
         * @param p_str_request: Request con los datos de la orden de trabajo a crear.
         */
        public string f_str_crearOT(string p_str_request) {
            JObject request_objeto = JObject.Parse(p_str_request);
            String codigoDocumento, resultado;
            JArray array_json_resultado = new JArray();
            doc_documento_ot ordenTrabajoDocumento;

            // Uses the indexer rather than SelectToken, so the key must be exactly
            // doc_documento_ot at the top level of the request.
            foreach (JObject item in JArray.Parse(request_objeto["doc_documento_ot"].ToString())) {
                resultado = FabricaDocumentos.obtenerOrdenTrabajo(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid).f_str_crearOT(item, out ordenTrabajoDocumento);
                // When creation produced an id, the object is replaced by one built from that id
                // and the user id. The prefix and number used for the code below then come from
                // that instance, not from the creator's out object. With id 0 or less, the
                // creator's object is used as is.
                if (ordenTrabajoDocumento.a_int_id > 0) {
                    ordenTrabajoDocumento = new doc_documento_ot(ordenTrabajoDocumento.a_int_id, this.m_int_idUsuario);
                }
                codigoDocumento = item["documento_codigo"]?.ToString() ?? ordenTrabajoDocumento.a_str_prefijo + "-" + ordenTrabajoDocumento.a_int_documento_numero;
                array_json_resultado.Add(a_miscelanea.f_job_armarRespuesta(codigoDocumento, resultado, ordenTrabajoDocumento.a_int_id));
            }
            return array_json_resultado.ToString();
        }

        /**
         * Metodo para creacion de documentos Cotización.
         * POST http://api/api/documentos/crearCot
         * @param p_str_request: Request con los datos de la cotizacion a crear [mediante array JSON].
         * */
        public string f_str_crearCOT(string p_str_request) {
            int idDocumento = 0;
            string codigoDocumento = "", resultado = "";
            JObject request_objeto = JObject.Parse(p_str_request);
            JArray array_json_resultado = new JArray();
            doc_documento_cotizacion docCotizacion;
            foreach (JObject item in JArray.Parse(request_objeto.SelectToken("doc_documento_cotizacion").ToString())) {
                idDocumento = 0;
                // Cotizaciones are created through obtenerCotizacion2, while
                // f_str_obtenerCotizacion reads them through obtenerCotizacion.
                resultado = FabricaDocumentos.obtenerCotizacion2(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid).f_str_crearCOT(item, out docCotizacion);
                idDocumento = docCotizacion.a_int_id;
                codigoDocumento = (item.SelectToken("documento_codigo") == null) ? null : item.SelectToken("documento_codigo").ToString();
                array_json_resultado.Add(a_miscelanea.f_job_armarRespuesta(codigoDocumento, resultado, idDocumento));
            }
            return array_json_resultado.ToString();
        }

        #endregion

        #region confirmacion de documentos

        /// <summary>
        /// Returns the documents matching a subtype and state, each with its items nested. Fields
        /// are checked in this order: consultar, then subtipodocumento, then estadotipodocumento,
        /// and the first one missing stops the call with a schema response.
        /// </summary>
        public string f_str_enviarDocumentos(string p_str_request) {
            JObject requestObj = JObject.Parse(p_str_request);
            if (requestObj.SelectToken("consultar") == null) {//Si no esta el campo consultar
                return a_miscelanea.f_job_armarRespuesta(null, "schema|No esta el campo principal consultar").ToString();
            }
            JObject consultarObj = JObject.Parse(requestObj.SelectToken("consultar").ToString());
            if (consultarObj.SelectToken("subtipodocumento") == null) {//Si no esta el campo subtipodocumento
                return a_miscelanea.f_job_armarRespuesta(null, "schema|No esta el campo subtipodocumento en consultar").ToString();
            }
            if (consultarObj.SelectToken("estadotipodocumento") == null) {//Si no esta el campo estadotipodocumento
                return a_miscelanea.f_job_armarRespuesta(null, "schema|No esta el campo estadotipodocumento en consultar").ToString();
            }
            // Both filter values are passed as their JSON text; the result is expected to hold a
            // doc_documento table and, optionally, a doc_itemDocumento table.
            DataSet tablaDocEnviar = FabricaDocumentos.obtenerDocumentoServicio(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid).f_dts_documentosAEnviar(consultarObj.SelectToken("subtipodocumento").ToString(), consultarObj.SelectToken("estadotipodocumento").ToString());

            JObject jsonArmarRespuesta = new JObject();

            // A DataSet with no tables is treated as a retrieval error, while a table with no rows
            // is reported as an "ok" response saying nothing matched.
            if (tablaDocEnviar.Tables.Count >= 1) {
                JArray documentos = new JArray();

                foreach (DataRow fila in tablaDocEnviar.Tables["doc_documento"].Rows) {
                    JArray Detalles = new JArray();
                    JObject doc = a_miscelanea.f_job_dataRowToJObject(fila);

                    // Item nesting happens only when exactly two tables came back. With one table,
                    // documents are returned without a doc_itemDocumento key.
                    if (tablaDocEnviar.Tables.Count == 2) {
                        // Selects the item rows of the current document by its id, e.g. a document
                        // with id 42 gives the filter "id_documento = 42".
                        DataView dataDetallesDoc_fil = new DataView(tablaDocEnviar.Tables["doc_itemDocumento"], "id_documento = " + fila["id"].ToString(), "", DataViewRowState.CurrentRows);

                        // ToTable copies the filtered rows, so each document gets its own detail
                        // array.
                        foreach (DataRow detalle in dataDetallesDoc_fil.ToTable().Rows) {
                            Detalles.Add(a_miscelanea.f_job_dataRowToJObject(detalle));
                        }

                        doc.Add("doc_itemDocumento", Detalles);
                    }
                    documentos.Add(doc);
                }
                if (documentos.Count > 0) {
                    jsonArmarRespuesta.Add("doc_documento", documentos);
                }
                else {
                    jsonArmarRespuesta = a_miscelanea.f_job_armarRespuesta(null, "ok|No existen documentos que cumplan con los parametros dados");
                }
            }
            else {
                jsonArmarRespuesta = a_miscelanea.f_job_armarRespuesta(null, "error|No se pudieron traer los datos de doc_documento y/o doc_itemDocumento _documentosEnviar");
            }

            return jsonArmarRespuesta.ToString();
        }


        /// <summary>
        /// Processes each element of the documentos array independently and sorts it into
        /// confirmaciones_ok when its final result is an empty string, or into confirmaciones_error
        /// otherwise. A failing item never stops the others, and the HTTP-style respuesta field is
        /// always 200.
        /// </summary>
        public string f_str_confirmarDocumentos(string p_str_request) {
            //Declarar el json de respuesta
            JObject json;

            //Parsear el string pasado por p_str_request
            JObject requestObj = JObject.Parse(p_str_request);
            if (requestObj.SelectToken("documentos") == null) {//Si no esta el array documentos
                return a_miscelanea.f_job_armarRespuesta(null, "schema|No esta el campo principal documentos").ToString();
            }

            JObject objeto_json;
            JArray array_correctas = new JArray();
            JArray array_incorrectas = new JArray();
            JArray documentos = JArray.Parse(requestObj.SelectToken("documentos").ToString());
            DataTable tablaEmail = null;

            foreach (JObject item in documentos) {
                // Reset for every item so an email list from an earlier item is not reused.
                tablaEmail = null;
                string _documento_samm = null;
                string _documento_codigo = null;
                string resultado = null;
                string _motivoestado_codigo = null;

                // A missing or empty codigo_estado sets an error text. Because later steps run
                // only while resultado is still null, such an item skips resolution and the state
                // change.
                if (item.SelectToken("codigo_estado") == null || item.SelectToken("codigo_estado").ToString() == "") {
                    resultado = "Es requerido el campo codigo_estado, debe ser no null/vacio";
                }
                // A documento_codigo given as JSON null is treated the same as an absent one,
                // which leaves _documento_codigo null.
                if (item["documento_codigo"] != null) {
                    if (item["documento_codigo"].Type.ToString() != "Null") {
                        _documento_codigo = item.SelectToken("documento_codigo").ToString();
                    }
                }

                if (item.SelectToken("motivoestado_codigo") != null) {
                    if (item["motivoestado_codigo"].Type.ToString() != "Null") {
                        _motivoestado_codigo = item.SelectToken("motivoestado_codigo").ToString();
                    }
                }

                // Spaces are removed and the list is split on commas into a one-column table. For
                // example "a , b" becomes "a,b" and yields two rows. An empty or absent email
                // leaves the table null.
                if (item["email"] != null) {
                    if (!string.IsNullOrEmpty(item["email"].ToString())) {
                        string[] listaemail = item.SelectToken("email").ToString().Replace(" ", string.Empty).Split(',');
                        tablaEmail = new DataTable();
                        tablaEmail.Columns.Add("email");
                        foreach (string email in listaemail) {
                            tablaEmail.Rows.Add(email);
                        }
                    }
                }

                string _tipodocumento = "";
                string _subtipodocumento = "";
                string _estadotipodocumento = "";

                if (resultado == null) { //Si el documento pasó la validación
                    // documento_samm takes precedence over documento_codigo. Deconstruction fills
                    // the type, subtype and state outputs, and an empty return string means it
                    // succeeded.
                    if (item.SelectToken("documento_samm") != null && item.SelectToken("documento_samm").ToString() != "") {
                        _documento_samm = item.SelectToken("documento_samm").ToString();
                        resultado = new samcore.Miscelanea().f_str_deconstruirDocSAMM(_documento_samm, out _tipodocumento, out _subtipodocumento, out _estadotipodocumento);
                    }
                    else if (_documento_codigo != null && _documento_codigo != "") {
                        // An empty string from the code lookup is treated as not found or
                        // ambiguous, and the client is told to send documento_samm instead.
                        _documento_samm = FabricaDocumentos.obtenerDocumentoServicio(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid).f_str_buscarDocumentoXcod(_documento_codigo);
                        if (_documento_samm != "") {
                            resultado = new samcore.Miscelanea().f_str_deconstruirDocSAMM(_documento_samm, out _tipodocumento, out _subtipodocumento, out _estadotipodocumento);
                        }
                        else {
                            resultado = "No existe documento con código " + _documento_codigo + " o tiene varios documentos asociados, se recomienda llenar el campo documento_samm ";
                        }
                    }
                    // An item that passed validation but sent neither documento_samm nor
                    // documento_codigo keeps resultado null. It therefore lands in the error list
                    // with a null descripcion.
                    if (resultado == "") {//Si se deconstruyo documento SAMM
                        IDocumentoServicio documentoServicio = FabricaDocumentos.obtenerDocumentoServicio(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid);
                        // codigo_estado was checked above; an item without mensaje changes the
                        // state with an empty message.
                        resultado = documentoServicio.f_str_cambiarEstadoDocumento(_tipodocumento, _subtipodocumento, _estadotipodocumento, item.SelectToken("mensaje")?.ToString() ?? "", item.SelectToken("codigo_estado").ToString(), _documento_codigo, _motivoestado_codigo, tablaEmail);
                        //Si la respuesta es satisfactoria y el estado es de aprobación de cotización, se crea el documento SELVIRO
                     
                            if (resultado == "" && item["codigo_estado"].ToString() == "APROBACION COTIZACION CLARO") {
                                // Runs only after a successful state change to the specific
                                // quotation-approval state code. It finds the related document id
                                // and creates the SELVIRO document, and that creation's result
                                // replaces resultado, so its failure moves the item to the error
                                // list.
                                IEspeciales especiales = new Especiales(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid);
                                int _int_idDocCaso = 0;
                                documentoServicio.f_str_buscarDocumento(out _int_idDocCaso, _tipodocumento, _subtipodocumento, _estadotipodocumento);
                                resultado = especiales.f_str_crearDocumentoSELVIRO(_int_idDocCaso);
                            }
                     
                    }
                }
                // The echoed documento_samm is either the value sent or the one found by code
                // lookup, which lets the client link each outcome to its document.
                objeto_json = new JObject();
                objeto_json.Add("documento_samm", _documento_samm);
                objeto_json.Add("documento_codigo", _documento_codigo);
                objeto_json.Add("descripcion", resultado);

                if (resultado == "") {
                    array_correctas.Add(objeto_json);
                }
                else {
                    array_incorrectas.Add(objeto_json);
                }
            }

            json = new JObject();
            json.Add("respuesta", (int)HttpStatusCode.OK);
            json.Add("confirmaciones_ok", array_correctas);
            json.Add("confirmaciones_error", array_incorrectas);
            return json.ToString();
        }
        #endregion

        #region inventario

        /// <summary>
        /// The subtype must parse as an int. Otherwise a schema response is returned instead of
        /// calling the document service.
        /// </summary>
        public string f_str_consultarCampos(String p_str_subtipo) {
            string json;

            int _int_tipo = -1;

            if (Int32.TryParse(p_str_subtipo, out _int_tipo)) {
                json = FabricaDocumentos.obtenerDocumentoServicio(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid).f_job_listarCamposXSubtipo(_int_tipo).ToString();
            }
            else {
                json = a_miscelanea.f_job_armarRespuesta(null, "schema|Es obligatorio el subtipo (debe ser un valor tipo int)").ToString();
            }

            return json;
        }

        #endregion

        #region Evaluaciones
        /// <summary>
        /// Builds a three-level tree of evaluations, then questions, then answer options from the
        /// doc_pregunta and doc_opcionRespuesta tables. A non-integer subtype returns a schema
        /// response.
        /// </summary>
        public string f_str_consultarEvaluaciones(string p_str_subtipo) {
            string json = "";

            int _int_tipo = -1;

            if (Int32.TryParse(p_str_subtipo, out _int_tipo)) {
                DataSet dtsPreguntas = FabricaEvaluacion.f_obtenerEvaluacion(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid).f_dts_consultarEvaluacionesXsubtipoDocumento(_int_tipo);

                // The first entry is the evaluation key used in filters; the other two are its
                // name and code, copied into each evaluation object.
                string[] campEval = { "id_evaluacion", "doc_evaluacion_evaluacion", "doc_evaluacion_evaluacion_codigo" };

                // The distinct values of these three columns give one row per evaluation, because
                // doc_pregunta repeats the evaluation data on every question row.
                DataTable distincEval = dtsPreguntas.Tables["doc_pregunta"].DefaultView.ToTable(true, campEval);

                // Each view is created once and refiltered inside the loops. Iterating ToTable
                // snapshots means a later change of RowFilter does not disturb the rows being
                // read.
                DataView dataPreguntas = new DataView(dtsPreguntas.Tables["doc_pregunta"], "", "", DataViewRowState.CurrentRows);
                DataView dataOpcRespuestas = new DataView(dtsPreguntas.Tables["doc_opcionRespuesta"], "", "", DataViewRowState.CurrentRows);

                JArray array_evaluaciones = new JArray();

                foreach (DataRow fila in distincEval.Rows) {
                    // Selects and orders the questions of the current evaluation, e.g. evaluation
                    // 3 gives "id_evaluacion = 3" sorted by orden.
                    dataPreguntas.RowFilter = campEval[0] + " = " + fila[campEval[0]]?.ToString();
                    dataPreguntas.Sort = "orden";
                    JArray array_prgs = new JArray();

                    foreach (DataRow fp in dataPreguntas.ToTable().Rows) {
                        // Selects and orders the options of the current question by its
                        // id_pregunta.
                        dataOpcRespuestas.RowFilter = "id_pregunta = " + fp["id_pregunta"]?.ToString();
                        dataOpcRespuestas.Sort = "orden";
                        JArray array_opRtas = new JArray();

                        foreach (DataRow fo in dataOpcRespuestas.ToTable().Rows) {
                            JObject objOpcRta = new JObject();

                            // id is emitted as a JSON number, while orden and valor are emitted as
                            // strings taken from the row values.
                            objOpcRta.Add("id", Int32.Parse(fo["id_opcionRespuesta"].ToString()));
                            objOpcRta.Add("opcionRespuesta", fo["opcionRespuesta"].ToString());
                            objOpcRta.Add("codigo", fo["opcionRespuesta_codigo"].ToString());
                            objOpcRta.Add("orden", fo["orden"].ToString());
                            objOpcRta.Add("valor", fo["valor"].ToString());

                            array_opRtas.Add(objOpcRta);
                        }

                        JObject objPregunta = new JObject();

                        objPregunta.Add("id", Int32.Parse(fp["id_pregunta"].ToString()));
                        objPregunta.Add("pregunta", fp["pregunta"].ToString());
                        objPregunta.Add("codigo", fp["pregunta_codigo"].ToString());
                        objPregunta.Add("orden", fp["orden"].ToString());
                        objPregunta.Add("valor", fp["valor"].ToString());

                        objPregunta.Add("opcResp", array_opRtas);

                        array_prgs.Add(objPregunta);
                    }

                    JObject itemEval = new JObject();
                    itemEval.Add("id", Int32.Parse(fila[campEval[0]].ToString()));
                    itemEval.Add("evaluacion", fila[campEval[1]].ToString());
                    itemEval.Add("codigo", fila[campEval[2]].ToString());
                    itemEval.Add("preguntas", array_prgs);

                    array_evaluaciones.Add(itemEval);
                }

                // The result is always wrapped under an "evaluaciones" key, which holds an empty
                // array when the subtype has no evaluations.
                json = new JObject() {
                    { "evaluaciones",array_evaluaciones }
                }.ToString();
            }
            else {
                json = a_miscelanea.f_job_armarRespuesta(null, "schema|Es obligatorio el subtipo (debe ser un valor tipo int)").ToString();
            }

            return json;
        }
        #endregion

        /// <summary>
        /// Turns each service row into a JSON object, then attaches the saved autosave content when
        /// the row has id_programacion.
        /// </summary>
        public string f_str_bandejaServicios() {
            DataTable resultServ = FServicios.getServicios(this.m_str_eid, this.m_str_uid, this.m_int_idUsuario).bandejaServicios();
            JArray Array_result = new JArray();
            JObject row_result = null;
            #region validacionAutoguardado
            // Relative path template under the application root; {0} is the programacion id plus
            // an optional suffix.
            String l_str_rutaAutoguardado = @"plantillas\soporte\autoguardadoapp\{0}.txt";
            string rutaServidor = HttpContext.Current.Server.MapPath("~/");
            #endregion
            foreach (DataRow row in resultServ.Rows) {
                row_result = new JObject();
                bool isResportTerminado = false;
                foreach (DataColumn col in resultServ.Columns) {
                    // Columns are mapped by type name: names containing "bool" become JSON
                    // booleans, names containing "int32" become numbers, and every other type is
                    // written as text.
                    if (col.DataType.ToString().ToLower().Contains("bool")) {
                        row_result.Add(col.ColumnName, (bool)row[col.ColumnName]);
                    }
                    else if (col.DataType.ToString().ToLower().Contains("int32")) {
                        row_result.Add(col.ColumnName, (int)row[col.ColumnName]);
                    }
                    else {
                        row_result.Add(col.ColumnName, row[col.ColumnName].ToString());
                    }
                }
                // The check is true when the result has an id_programacion column, so services
                // without one get neither reporteTerminado nor autoguardado.
                if (row_result["id_programacion"] != null) {
                    #region validacionAutoguardadoArchivo

                    string result;
                    String l_str_error;
                    #region verificacionRepTerminado
                    //verificar si el reporte termino 
                    if (System.IO.File.Exists(rutaServidor + string.Format(l_str_rutaAutoguardado, (row_result["id_programacion"]?.ToString()) + "rp"))) {
                        result = a_miscelanea.f_str_leerArchivo(string.Format(l_str_rutaAutoguardado, (row_result["id_programacion"]?.ToString()) + "rp"), out l_str_error);
                        isResportTerminado = string.IsNullOrEmpty(l_str_error);
                    }
                    else if (System.IO.File.Exists(rutaServidor + string.Format(l_str_rutaAutoguardado, (row_result["id_programacion"]?.ToString()) + "att"))) {
                        result = a_miscelanea.f_str_leerArchivo(string.Format(l_str_rutaAutoguardado, (row_result["id_programacion"]?.ToString()) + "att"), out l_str_error);
                    }
                    else {
                        // The fallback read is not preceded by an existence check, so a missing
                        // file is reported through l_str_error and the text returned in result.
                        result = a_miscelanea.f_str_leerArchivo(string.Format(l_str_rutaAutoguardado, row_result["id_programacion"]), out l_str_error);
                    }
                    row_result.Add("reporteTerminado", isResportTerminado);
                    // An empty l_str_error means the file content is expected to be JSON and is embedded
                    // as an object. Otherwise, the raw text is sent as a string.
                    if (string.IsNullOrEmpty(l_str_error)) {
                        row_result.Add("autoguardado", JObject.Parse(result));
                    }
                    else {
                        row_result.Add("autoguardado", result);
                    }
                    #endregion
                    #endregion
                }

                Array_result.Add(row_result);
            }

            return Array_result.ToString();
        }

        /// <summary>
        /// Converts the checklist rows of a work order to JSON and attaches the selectable options
        /// to rows whose tipo is 9.
        /// </summary>
        public string f_str_listaServicio(int p_int_idOT) {
            DataTable resultOT = FServicios.getServicios(this.m_str_eid, this.m_str_uid, this.m_int_idUsuario).listaChequeo(p_int_idOT);
            JArray Array_result = new JArray();
            JObject row_result = null;
            foreach (DataRow row in resultOT.Rows) {
                row_result = new JObject();
                foreach (DataColumn col in resultOT.Columns) {
                    // Separate if statements by type name. Columns whose type contains none of
                    // Int, Double, String or Boolean, such as dates, are left out of the output.
                    if (col.DataType.ToString().Contains("Int")) {
                        row_result.Add(col.ColumnName, (Int32)row[col.ColumnName]);
                    }
                    if (col.DataType.ToString().Contains("Double")) {
                        row_result.Add(col.ColumnName, (Double)row[col.ColumnName]);
                    }
                    if (col.DataType.ToString().Contains("String")) {
                        row_result.Add(col.ColumnName, row[col.ColumnName].ToString());
                    }
                    if (col.DataType.ToString().Contains("Boolean")) {
                        row_result.Add(col.ColumnName, (bool)row[col.ColumnName]);
                    }
                }
                if (row["tipo"].ToString() == "9") {//lista de valores 
                    JArray opciones = new JArray();
                    // Options of the attribute whose id is the row's id, ordered by orden.
                    DataTable resultOpcions = equ_opcionAtributo.f_dttequ_opcionAtributos("id_atributo = " + row["id"].ToString(), "orden", "id", "");
                    foreach (DataRow rowOpt in resultOpcions.Rows) {
                        string resultAtrDepen;
                        JObject optRow = new JObject();
                        equ_opcionAtributo l_obj_opcionAtributo = new equ_opcionAtributo((int)rowOpt["id"], -1);
                        optRow.Add("id", l_obj_opcionAtributo.a_int_id);
                        optRow.Add("opcion", l_obj_opcionAtributo.a_str_opcionAtributo);
                        resultAtrDepen = null;

                        // Collects, as one string, the id_atributo values of the active links that
                        // point to this option. These are the attributes that depend on the option
                        // being chosen.
                        resultAtrDepen = samcore.Miscelanea.f_str_campoToComas(cat_atributo_opcionAtributo.f_dttcat_atributo_opcionAtributos("id_opcionAtributo = " + l_obj_opcionAtributo.a_int_id.ToString() + " and active = 1", "", "id_atributo", ""), "id_atributo", ",");

                        // No dependent attributes is sent as JSON null rather than an empty
                        // string.
                        if (resultAtrDepen == "") { resultAtrDepen = null; }

                        optRow.Add("atributoDependiente", resultAtrDepen);
                        opciones.Add(optRow);
                    }
                    row_result.Add("opciones", opciones);
                }
                Array_result.Add(row_result);
            }

            return Array_result.ToString();
        }

        /**
         * Método encargado de crear alquileres.
         * POST http://api/api/documentos/crearAlquiler
         * @param p_str_request: Request con los datos del alquiler a crear.
         */
        public string f_str_crearAlquiler(String p_str_request) {
            int idDocumento = 0;
            string codigoDocumento = "", resultado = "";
            JObject request_objeto = JObject.Parse(p_str_request);
            JArray array_json_resultado = new JArray();
            doc_documento_alquiler objeto_doc_documento_alquiler;
            // Same per-item creation pattern over doc_documento_alquiler; the response code is the
            // client's documento_codigo or null.
            foreach (JObject item in JArray.Parse(request_objeto.SelectToken("doc_documento_alquiler").ToString())) {
                idDocumento = 0;
                resultado = FabricaDocumentos.obtenerAlquiler(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid).f_str_crearAlquiler(item, out objeto_doc_documento_alquiler);
                idDocumento = objeto_doc_documento_alquiler.a_int_id;
                codigoDocumento = (item.SelectToken("documento_codigo") == null) ? null : item.SelectToken("documento_codigo").ToString();
                array_json_resultado.Add(a_miscelanea.f_job_armarRespuesta(codigoDocumento, resultado, idDocumento));
            }
            return array_json_resultado.ToString();
        }

        /// <summary>
        /// Metodo para obtener la cotizacion creada
        /// <para>p_int_idCot ->id de tipo cotizacion </para>
        /// </summary>        
        public string f_str_obtenerCotizacion(int p_int_idCot) {
            JObject json = new JObject();
            IMiscelaneaWS miscelanea = new MiscelaneaWS(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid);

            IDocumentoCotizable documentoCot = FabricaDocumentos.obtenerCotizacion(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid);
            // A result with more than one property is taken as a found quotation. One property or
            // fewer is answered with a schema response that carries the requested id as the code.
            JObject datosTemp = documentoCot.f_job_obtenerDocumento_CamposMostrarApi(p_int_idCot.ToString());
            if (datosTemp.Count > 1) {
                // Adds the quotation's attribute rows as a doc_documentoAtributo array inside the
                // document before it is wrapped under doc_documento_cotizacion.
                datosTemp.Add("doc_documentoAtributo", JArray.FromObject(documentoCot.f_job_atributosCotizacion(p_int_idCot.ToString()).SelectToken("doc_documentoAtributo")));
                json.Add("doc_documento_cotizacion", datosTemp);
            }
            else {
                json = miscelanea.f_job_armarRespuesta(p_int_idCot.ToString(), "schema|No existe la cotizacion");
            }

            return json.ToString();
        }
        /// <summary>
        /// Metodo para listar los repuestos sugeridos para una OT
        /// <para>idOt ->numero OT </para>
        /// </summary>  
        public string f_str_listarRepuestos(int idOt) {
            string result = "";

            try {
                // Runs the mob_repuestosSugeridos command with the OT number and serializes the
                // resulting table as indented JSON. Any exception reaches the caller.
                result = JsonConvert.SerializeObject(tablas.f_dtt_ejecutarcomando($"mob_repuestosSugeridos  {idOt} "), Newtonsoft.Json.Formatting.Indented);
            }
            catch (Exception ex) {
                throw ex;
            }
            return result;
        }

    }
}
