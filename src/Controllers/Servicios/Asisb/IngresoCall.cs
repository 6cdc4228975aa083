/*
 * Serves the equipment and work-order calls. Each public method takes a JSON request string or an
 * id, turns it into a SQL filter or an enriched JSON document, and hands it to data-layer tables,
 * factories or the documents controller. The result comes back as a serialized JSON string. Every
 * call is scoped by the user id, eid and uid fixed in the constructor, which are passed on to each
 * factory and query. Equipment reads go through f_str_consultarEquipo and plain table reads
 * through f_str_consultarInfo. OT and solicitud creation first copy equipment fields and default
 * dates into the request. Reopen and approval replies are wrapped by the shared MiscelaneaWS
 * instance.
 */
using Newtonsoft.Json.Linq;
using System;
using capadatos;
using samcore;
using System.Data;
using System.Web.Http;
using Newtonsoft.Json;
using samcore.Mantenimiento;

namespace Controllers.Servicios.Asisb
{
    /// <summary>
    /// No method here changes the identity properties after construction, so every call on one
    /// instance runs with the same user, eid and uid.
    /// </summary>
    public class IngresoCall : IIngresoCall
    {
        /// <summary>
        /// User id passed to every factory, to document state changes and to the session lookup
        /// used when approving an OT.
        /// </summary>
        public int m_int_idUsuario { get; set; }
        /// <summary>
        /// Passed as the eid argument to every data-layer query and factory in this class.
        /// </summary>
        public string m_str_eid { get; set; }
        /// <summary>
        /// Never used in a filter; it is only forwarded to the solicitud, sistema, documents and
        /// state-change calls.
        /// </summary>
        public string m_str_uid { get; set; }
        /// <summary>
        /// Created once in the constructor and used to build the JSON envelope for reopening,
        /// approval and document creation.
        /// </summary>
        public Controllers.Miscelanea.MiscelaneaWS a_miscelaneaWS { get; }

        public IngresoCall(int p_int_idUsuario, string p_str_eid, string p_str_uid)
            : base()
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
            a_miscelaneaWS = new Controllers.Miscelanea.MiscelaneaWS();
        }

        /// <summary>
        /// Reads the seg_usuario row of the constructed user with all columns listed for that
        /// table.
        /// </summary>
        public string f_str_infoUsuario()
        {
            return this.f_str_consultarInfo("seg_usuario", string.Format("id = {0}", this.m_int_idUsuario));
        }

        /// <summary>
        /// Expects the keys porComponente, palabraClave, idCliente, ot and documento_codigo. A
        /// missing key throws on ToString, and idCliente must parse as an int.
        /// </summary>
        public string f_str_buscarEquipo(string p_str_request)
        {
            JObject jRequest = JObject.Parse(p_str_request);
            string p_str_porComponente = jRequest["porComponente"].ToString(), p_str_palabraClave = f_str_escaparTexto(jRequest["palabraClave"].ToString())
                , p_str_idcliente = jRequest["idCliente"].ToString(), p_str_ot = jRequest["ot"].ToString()
                , p_str_documento_codigo = jRequest["documento_codigo"].ToString();
            int p_int_idcliente;
            p_int_idcliente = int.Parse(p_str_idcliente);
            string p_str_filtro = "", p_str_campo, p_str_filtro_OT = "";
            DataTable dataEquipojoin;

            // 'true' keeps only rows with id_equipo > 0 and 'false' only id_equipo = 0. 'losdos'
            // or any other value adds no condition. For example, porComponente 'true' with
            // palabraClave 'abc' gives " id_equipo > 0 and  (equipo like '%abc%' or ...)".
            if (p_str_porComponente != "losdos")
            {
                if (p_str_porComponente == "true")
                {
                    p_str_filtro_OT = " id_equipo > 0 and ";
                }
                else if (p_str_porComponente == "false")
                {
                    p_str_filtro_OT = " id_equipo = 0 and ";
                }
            }
            // The escaped keyword is matched as a substring of the name, the code or the serial.
            p_str_filtro = p_str_filtro_OT + $" (equipo like '%{p_str_palabraClave}%' or equipo_codigo like '%{p_str_palabraClave}%' or equipo_serial like '%{p_str_palabraClave}%')";

            // A client id of 0 or less leaves the search open to all clients.
            if (p_int_idcliente > 0)
            {
                p_str_filtro = string.Format("{0} and id_tercero = {1}", p_str_filtro, p_int_idcliente);
            }
            dataEquipojoin = new DataTable();
            // When an OT number or document code is given, the matching OTs are read first. Their
            // id_equipo values, aliased as id, then restrict the equipment search.
            if (p_str_ot != "" || p_str_documento_codigo != "")
            {
                string p_str_filtroOT = "";
                if (p_str_ot != "")
                {
                    p_str_filtroOT = $"doc_documento_ot_documento_numero = '{f_str_escaparTexto(p_str_ot)}'";
                }
                // When both filters are present they are joined with and. The document code is
                // matched as a prefix, while the OT number must match exactly.
                if (p_str_ot != "" && p_str_documento_codigo != "")
                {
                    p_str_filtroOT += " and ";
                }
                if (p_str_documento_codigo != "")
                {
                    p_str_filtroOT += $"doc_documento_ot_documento_codigo like '{f_str_escaparTexto(p_str_documento_codigo)}%'";
                }
                dataEquipojoin = capadatos.samm_datos.doc_documento_ot.f_dttdoc_documento_otes(p_str_filtroOT, "", "id_equipo id", this.m_str_eid);
            }
            // An OT or code search with no matching OT returns an empty equ_equipo table straight
            // away, so the equipment query never gets an empty in-list.
            if (p_str_ot != "" || p_str_documento_codigo != "")
            {
                if (dataEquipojoin.Rows.Count == 0)
                {
                    return new Serializar().Serialize(new DataTable("equ_equipo"));
                }
                // The equipment ids found on the OTs become an in-list. For example, OT rows
                // pointing to equipment 5 and 9 add " and id in (5,9)".
                p_str_filtro += " and id in (" + samm_logica.Miscelanea.f_str_campoToComas(dataEquipojoin, "id", ",") + ")";
            }

            // Only id and name are returned for the search list; the full header comes from
            // f_str_obtenerCabeceraEquipo.
            p_str_campo = "id, equipo";
            return this.f_str_consultarEquipo(p_str_filtro, p_str_campo, "");
        }

        /// <summary>
        /// Each empty input becomes the always-true filter 1 = 1, so with both empty every OT is
        /// returned. The two parts are always joined with and.
        /// </summary>
        public string f_str_buscarOT(string p_str_request)
        {
            JObject jRequest = JObject.Parse(p_str_request);
            string p_str_ot = jRequest["ot"].ToString(), p_str_documento_codigo = jRequest["documento_codigo"].ToString();

            string p_str_filtroOT = "1 = 1", p_str_filtroDocumento = " 1 = 1";
            if (p_str_ot != "")
            {
                p_str_filtroOT = $"doc_documento_ot_documento_numero = '{f_str_escaparTexto(p_str_ot)}'";
            }
            if (p_str_documento_codigo != "")
            {
                p_str_filtroDocumento = $"doc_documento_ot_documento_codigo like '{f_str_escaparTexto(p_str_documento_codigo)}%'";
            }

            // Selects only the OT id and the service type name.
            DataTable datos = capadatos.samm_datos.doc_documento_ot.f_dttdoc_documento_otes(p_str_filtroOT + " and " + p_str_filtroDocumento, "", "id, gen_tipoServicio_tipoServicio tipoServicio", this.m_str_eid);
            datos.TableName = "documentoOT";
            return new Serializar().Serialize(datos);
        }

        /// <summary>
        /// The id must parse as an int. The equipment's main photo is read as Base64 first and
        /// handed to f_str_consultarEquipo, which attaches it as an imagen column when it is not
        /// empty.
        /// </summary>
        public string f_str_obtenerCabeceraEquipo(string p_str_id)
        {
            string p_str_filtro, p_str_campo;
            p_str_filtro = "id = " + int.Parse(p_str_id);
            p_str_campo = "id, equipo as nombre, equipo_codigo as codigo, ubicacion as direccion, nombreContacto as contacto, equ_estadoEquipo_estadoEquipo estado, equ_estadoEquipo_activo estadoActivo";
            string p_str_foto = f_str_consultarArchivo(int.Parse(p_str_id));
            return f_str_consultarEquipo(p_str_filtro, p_str_campo, p_str_foto);
        }

        /// <summary>
        /// This method and the next three each build a fresh IEquipo from the factory and serialize
        /// one table for the parsed equipment id.
        /// </summary>
        public string f_str_obtenerInfoBasica(string p_str_id)
        {
            IEquipo a_objEquipo = FabricaEquipo.f_str_CrearEquipo(this.m_int_idUsuario, this.m_str_eid);
            return new Serializar().Serialize(a_objEquipo.f_dtt_ConsultarInfoBasicaEquipo(int.Parse(p_str_id)));
        }

        public string f_str_obtenerInfoComponente(string p_str_id)
        {
            IEquipo a_objEquipo = FabricaEquipo.f_str_CrearEquipo(this.m_int_idUsuario, this.m_str_eid);
            return new Serializar().Serialize(a_objEquipo.f_dtt_datosComponentesEquipo(int.Parse(p_str_id)));
        }

        public string f_str_obtenerInfoPlanMtto(string p_str_id)
        {
            IEquipo a_objEquipo = FabricaEquipo.f_str_CrearEquipo(this.m_int_idUsuario, this.m_str_eid);
            return new Serializar().Serialize(a_objEquipo.f_dtt_planesMttoEquipo(int.Parse(p_str_id)));
        }

        public string f_str_obtenerInfoServicios(string p_str_id)
        {
            IEquipo a_objEquipo = FabricaEquipo.f_str_CrearEquipo(this.m_int_idUsuario, this.m_str_eid);
            return new Serializar().Serialize(a_objEquipo.f_dtt_serviciosEquipo(int.Parse(p_str_id)));
        }

        /// <summary>
        /// Lists the solicitudes of the equipment, reading their date and state through subqueries
        /// on the doc_documento views. The atencion column is always an empty string.
        /// </summary>
        public string f_str_obtenerInfoSolicitudes(string p_str_id)
        {
            string p_str_filtro = $"id_equipo = {int.Parse(p_str_id)}", p_str_campo = "id idSol, (select fecha_fh from doc_documento where id = view_doc_documento_solicitud.id) fecha, motivoServicio observacion, '' atencion, (select doc_estadoTipoDocumento_estadoTipoDocumento from view_doc_documento where id = view_doc_documento_solicitud.id) estado";
            DataTable dtt = samcore.FabricaDocumentos.obtenerSolicitud(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid).f_dtt_consultarSolicitud(p_str_filtro, "", p_str_campo, "");
            dtt.TableName = "solicitudesEquipo";
            return new Serializar().Serialize(dtt);
        }

        /// <summary>
        /// Without a client, returns every active service type.
        /// </summary>
        public string f_str_obtenerTiposServicio()
        {
            return f_str_consultarInfo("gen_tipoServicio", "active = 1");
        }

        /// <summary>
        /// With a client, returns only the service types configured as active for that id_tercero
        /// in gen_configuracionServicio. Since id_tercero is an int, concatenating it keeps the
        /// filter numeric.
        /// </summary>
        public string f_str_obtenerTiposServicio(int id_tercero)
        {
            return f_str_consultarInfo("gen_tipoServicio", "id in (select id_tiposervicio from gen_configuracionServicio where active = 1 and id_tercero ="+id_tercero+")");
        }

        public string f_str_obtenerDepartamento()
        {
            return f_str_consultarInfo("ort_departamentoSolicitud", "active = 1");
        }

        /// <summary>
        /// The catalog factory resolves the catalogs valid for both the service type and the
        /// client.
        /// </summary>
        public string f_str_obtenerCatalogosOT(int p_int_idTipoServicio, int p_int_idTercero)
        {
            ICatalogo a_objCatalogo = samcore.FabricaCatalogo.f_obj_crearcata(this.m_int_idUsuario, this.m_str_eid);

            return new Serializar().Serialize(a_objCatalogo.f_dtt_consultarCatalogoXTipoServicio(p_int_idTipoServicio, p_int_idTercero));
        }

        public string f_str_obtenerCatalogosSOL()
        {
            // Only active catalogs whose subtype belongs to id_tipoCatalogo 3 are listed.
            return f_str_consultarInfo("cat_catalogo", "id_subtipoCatalogo in (SELECT id FROM cat_subtipoCatalogo WHERE id_tipoCatalogo = 3) and active = 1");
        }

        /// <summary>
        /// The equipment id must parse as an int; the option code is passed through unchanged.
        /// </summary>
        public string f_str_obtenerAtributosOT(string p_str_idEquipo, string p_str_codOpcionAtributo)
        {
            DataTable datos = capadatos.samm_datos.doc_subtipoDocumento_atributo.f_dtt_atributosSubtipoDoc(
                int.Parse(p_str_idEquipo), p_str_codOpcionAtributo);
            datos.TableName = "atributosOT";
            return new Serializar().Serialize(datos);
        }

        /// <summary>
        /// Same inputs as f_str_obtenerAtributosOT, but returns the dependent options of the
        /// attribute.
        /// </summary>
        public string f_str_obteneOpcionAtributosDpt(string p_str_idEquipo, string p_str_codOpcionAtributo)
        {
            DataTable datos = capadatos.samm_datos.equ_opcionAtributoDependiente.f_dtt_opcionesAtributoDepentientes(
                int.Parse(p_str_idEquipo), p_str_codOpcionAtributo);
            datos.TableName = "opcAtributosDpt";
            return new Serializar().Serialize(datos);
        }

        public string f_str_obtenerActividades()
        {
            return f_str_consultarInfo("cat_catalogo_actividad", "active = 1");
        }

        public string f_str_obtenerClientes()
        {
            return f_str_consultarInfo("ter_tercero", "escliente = 1 and active = 1");
        }

        /// <summary>
        /// Reads the newest state-change record of the document (top 1, ordered by id desc) and
        /// interprets its notas as JSON. A code of 200 yields numCaso and any other code yields
        /// message. With no code but an objectResponse array, every item's message is concatenated,
        /// each followed by a newline. Notes matching neither shape give an empty string.
        /// </summary>
        public string f_str_obtenerCasoSELVIRO(string p_str_idOT)
        {
            string p_str_respuestaSELVIRO = string.Empty;
            DataTable dttRes = capadatos.samm_datos.doc_documento_estadoTipoDocumento.f_dttdoc_documento_estadoTipoDocumentos(
                "id_documento = " + int.Parse(p_str_idOT), "id desc", "top 1 * ", this.m_str_eid);
            // With no state record Rows[0] throws. The Contains check is a plain substring test,
            // so notes without the text "code" are never parsed.
            if (dttRes.Rows[0]["notas"].ToString().Contains("code"))
            {
                JObject jsonRes = JObject.Parse(dttRes.Rows[0]["notas"].ToString());
                if (jsonRes["code"] != null)
                {
                    if (jsonRes["code"].ToString() == "200")
                    {
                        p_str_respuestaSELVIRO = jsonRes["numCaso"].ToString();
                    }
                    else if (jsonRes["code"].ToString() != "200")
                    {
                        p_str_respuestaSELVIRO = jsonRes["message"].ToString();
                    }
                }
                else if (jsonRes["objectResponse"] != null)
                {
                    foreach (JObject json in JArray.Parse(jsonRes["objectResponse"].ToString()))
                    {
                        p_str_respuestaSELVIRO += json["message"].ToString() + "\n";
                    }
                }
            }

            return p_str_respuestaSELVIRO;
        }

        public JArray f_jar_obtenerSistemasXEquipo(int p_int_idEquipo)
        {
            var fabricaSistema = samcore.Mantenimiento.FabricaSistema.f_obtenerSistema(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid);
            // The sistema objects of the equipment are converted with JArray.FromObject, so the
            // reply is JSON rather than a serialized table.
            return JArray.FromObject(fabricaSistema.f_obj_obtenerSistemasXEquipo(p_int_idEquipo));
        }

        /// <summary>
        /// Adds equipment-derived fields and default dates to each doc_documento_ot entry. The
        /// enriched JSON is then passed to the documents controller, which creates the OT.
        /// </summary>
        public string f_str_crearOT(string p_str_request)
        {
            JObject jsonDocumento = JObject.Parse(p_str_request);
            f_adicionarCamposJSON_OT(ref jsonDocumento);
            Controllers.Documentos.IDocumentos Documentos = new Controllers.Documentos.Documentos(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid);
            return Documentos.f_str_crearOT(jsonDocumento.ToString());
        }

        /// <summary>
        /// Expects idOT as an int and a doc_documento_ot object. The original OT's
        /// departamentoSolicitud code is copied into that object, and a single item carrying the
        /// warranty activity catalog is attached before the reopening is created.
        /// </summary>
        public string f_str_reaperturaOT(string t_str_request)
        {
            JObject jRequest = JObject.Parse(t_str_request);
            int p_int_idOT = (int)jRequest["idOT"];
            // Rows[0] throws if no OT has that id.
            string t_str_departamentoSolicitud = capadatos.samm_datos.doc_documento_ot.f_dttdoc_documento_otes(string.Format("id = {0}",p_int_idOT), string.Empty, "ort_departamentoSolicitud_departamentoSolicitud_codigo departamentoSolicitud_codigo", this.m_str_eid).Rows[0]["departamentoSolicitud_codigo"].ToString();
            JObject jDocumentoOT = JObject.Parse(jRequest["doc_documento_ot"].ToString());
            // JObject.Add throws if the request already carries departamentoSolicitud, and the
            // same holds for doc_itemDocumento below.
            jDocumentoOT.Add("departamentoSolicitud", t_str_departamentoSolicitud);
            jRequest["doc_documento_ot"].Replace(jDocumentoOT);

            // Consultar el código del catálogo de Actividad de Garantía
            string sel_cat = string.Format("select [dbo].[f_asis_actividadGarantia]({0}) as catalogo", p_int_idOT);
            // The catalog code comes from the database function evaluated for this OT; the id is
            // an int, so it is placed directly in the select.
            string catalogo = capadatos.samm_datos.tablas.f_dtt_ejecutarcomando(sel_cat).Rows[0]["catalogo"].ToString();
            JObject jDocumentoOTItem = new JObject
            {
                { "catalogo", catalogo },
                { "cantidad", 1 },
            };
            jRequest.Add("doc_itemDocumento", jDocumentoOTItem);

            var DocumentOT = FabricaDocumentos.obtenerOrdenTrabajo(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid);
            string respuestaOT = DocumentOT.f_str_crearReaperturaOT(jRequest.ToString());
            // A three-part reply carries the document reference in the second part and its numeric
            // id in the third. For example, "ok|X1|345" is answered with reference X1 and id 345.
            // Any other reply is passed on as the message with id 0.
            if (respuestaOT.Contains("|") && respuestaOT.Split('|').Length == 3) // todo bien
            {
                string[] respuesta = respuestaOT.Split('|');
                return a_miscelaneaWS.f_job_armarRespuesta(respuesta[1], respuestaOT, int.Parse(respuesta[2])).ToString();
            }
            return a_miscelaneaWS.f_job_armarRespuesta(string.Empty, respuestaOT, 0).ToString();
        }

        /// <summary>
        /// Same flow as f_str_crearOT, using the solicitud enrichment and the documents
        /// controller's solicitud creation.
        /// </summary>
        public string f_str_crearSOL(string p_str_request)
        {
            JObject jsonSolicitud = JObject.Parse(p_str_request);
            f_adicionarCamposJSON_SOL(ref jsonSolicitud);
            Controllers.Documentos.IDocumentos Documentos = new Controllers.Documentos.Documentos(this.m_int_idUsuario, this.m_str_eid, this.m_str_uid);
            return Documentos.f_str_crearSolicitud(jsonSolicitud.ToString());
        }

        /// <summary>
        /// Expects the keys id, estado and notas. An id that does not parse as a positive int skips
        /// the state change and answers "No llega ID"; a missing id key throws.
        /// </summary>
        public string f_str_aprobarOT(string p_str_request)
        {
            JObject jRequest = JObject.Parse(p_str_request);
            string p_respuesta;
            int p_int_idDocumento;
            int.TryParse(jRequest["id"].ToString(), out p_int_idDocumento);
            if (p_int_idDocumento > 0)
            {
                samm_logica.Documento documentoService = new samm_logica.Documento();
                capadatos.samm_datos.doc_documento documentoWS = new capadatos.samm_datos.doc_documento(p_int_idDocumento, this.m_int_idUsuario);
                // estado is a state code resolved against the OT document type for this eid.
                documentoWS.a_int_id_estadoTipoDocumento = samm_logica.Documento.f_int_estadoDocumento(jRequest["estado"].ToString(), (int)enu_tipoDocumento.OT, this.m_str_eid); // aprueba cliente
                // The last argument is the sesion value of the first session row created by this
                // user whose sesion is not 'ok'. If there is none, Rows[0] throws.
                p_respuesta = documentoService.f_str_cambiarEstadoDocumentoAPI(ref documentoWS, documentoWS.a_int_id_estadoTipoDocumento,
                    this.m_str_eid, this.m_str_uid, this.m_int_idUsuario, string.Empty, string.Empty, false,
                    jRequest.SelectToken("notas").ToString(), DateTime.MinValue, false, null, null, null, false,
                    string.Empty, capadatos.samm_datos.seg_sesion.f_dttseg_sesiones("sesion<>'ok' and id_usuario_creo=" + this.m_int_idUsuario.ToString(), "", "sesion", this.m_str_eid).Rows[0]["sesion"].ToString());
                // An empty reply from the state change becomes "ok|". Any other text is returned
                // as the message.
                if (string.IsNullOrEmpty(p_respuesta)) // Solo si no hay error o advertencia
                {
                    p_respuesta = "ok|" + p_respuesta;
                }
            }
            else
            {
                p_respuesta = "No llega ID";
            }

            // The document id is echoed in the envelope even when it is 0.
            return this.a_miscelaneaWS.f_job_armarRespuesta(string.Empty, p_respuesta, p_int_idDocumento).ToString();
        }

        /// <summary>
        /// The id must parse as an int; the factory's result table is returned serialized.
        /// </summary>
        public string f_str_inactivarEquipo(string p_str_idEquipo)
        {
            IEquipo a_objEquipo = FabricaEquipo.f_str_CrearEquipo(this.m_int_idUsuario, this.m_str_eid);
            return new Serializar().Serialize(a_objEquipo.f_dtt_InactivarEquipo(int.Parse(p_str_idEquipo)));
        }

        public string f_str_obtenerDetalleCamposOT()
        {
            return f_job_detalleCamposOT().ToString();
        }

        /// <summary>
        /// Describes the OT form fields from the _columnas metadata, one property per column name
        /// holding required flag, type, size and regular expression. requerido must parse as a
        /// bool. A column name found in both tables makes Add throw on the second occurrence.
        /// </summary>
        private JObject f_job_detalleCamposOT()
        {
            DataTable dtt_columnas = capadatos.samm_datos.tablas.f_dtt_ejecutarcomando("select columna, requerido, tipo, tamano, expresionRegular from _columnas where tabla in ('doc_documento', 'doc_documento.ot') and columna in ( 'contacto', 'fecha_fh', 'id_tipoServicio', 'id_departamentoSolicitud', 'telefono', 'motivoServicio', 'id_sistema')");
            JObject jColumnas = new JObject();
            foreach (DataRow item in dtt_columnas.Rows)
            {
                jColumnas.Add(item["columna"].ToString(), new JObject { { "esObligatorio", bool.Parse(item["requerido"].ToString()) }, { "tipo", item["tipo"].ToString() }
                , { "tamano", item["tamano"].ToString() }, { "expReg", item["expresionRegular"].ToString() } });
            }
            return jColumnas;
        }

        /// <summary>
        /// A non-empty Base64 string is stored in a new imagen column of the first row only. With
        /// no matching rows, Rows[0] throws.
        /// </summary>
        private string f_str_consultarEquipo(string p_str_filtro, string p_str_campo, string p_str_Base64)
        {
            samcore.IEquipo a_objEquipo = samcore.FabricaEquipo.f_str_CrearEquipo(this.m_int_idUsuario, this.m_str_eid);
            DataTable dtEquipo;
            dtEquipo = a_objEquipo.f_dta_ConsultarEquipo(p_str_filtro, "", p_str_campo, "");
            if (p_str_Base64 != "")
            {
                dtEquipo.Columns.Add("imagen");
                dtEquipo.Rows[0]["imagen"] = p_str_Base64;
            }

            return new Serializar().Serialize(dtEquipo);
        }

        /// <summary>
        /// Selects every column f_str_todasColumnas lists for the table; the filter text is used
        /// verbatim.
        /// </summary>
        private string f_str_consultarInfo(string p_str_tabla, string p_str_filtro)
        {
            ConsultaBD a_objConsulta = new ConsultaBD();
            DataTable dtInfo;
            dtInfo = a_objConsulta.f_dtt_datosXtabla(p_str_tabla, p_str_filtro, samm_logica.Aplicacion.f_str_todasColumnas(p_str_tabla, false, true), this.m_str_eid);
            return new Serializar().Serialize(dtInfo);
        }

        /// <summary>
        /// Builds the folder path ubicacionSitioPrincipal +
        /// \archivos\equ_equipo\&lt;id&gt;\principal\ (for id 7, ...\equ_equipo\7\principal\). It
        /// returns the first file's Base64 content, or an empty string when there is no row or the
        /// value is DBNull.
        /// </summary>
        private string f_str_consultarArchivo(int p_int_idEquipo)
        {
            string p_str_ruta = System.Web.Configuration.WebConfigurationManager.AppSettings["ubicacionSitioPrincipal"];
            p_str_ruta = p_str_ruta + string.Format("\\archivos\\equ_equipo\\{0}\\principal\\", p_int_idEquipo);
            DataTable dtArchivo = samcore.FabricaArchivo.f_obj_obtenerArchivo().f_dtt_obtenerArchivoBase64(p_str_ruta, "equ_equipo", p_int_idEquipo, true);
            if (dtArchivo.Rows.Count > 0)
            {
                if (dtArchivo.Rows[0]["archivo"].GetType().ToString() == "System.DBNull")
                {
                    return string.Empty;
                }
                return dtArchivo.Rows[0]["archivo"].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a single-quoted SQL literal; for
        /// example d'or becomes d''or. A null input stays null.
        /// </summary>
        private static string f_str_escaparTexto(string p_str_valor)
        {
            return p_str_valor?.Replace("'", "''");
        }

        /// <summary>
        /// Builds a table with one row per non-empty JSON object. Columns are added as new property
        /// names appear, so earlier rows hold DBNull in columns first seen later.
        /// </summary>
        private DataTable f_dtt_tabla(string p_str_nombreTabla, JArray p_jar_json)
        {
            DataTable dtTable = new DataTable();
            dtTable.TableName = p_str_nombreTabla;
            foreach (JObject item in p_jar_json)
            {
                // The current row count is the index of the row the overload is about to append.
                this.f_dtt_tabla(p_str_nombreTabla, item, ref dtTable, dtTable.Rows.Count);
            }
            return dtTable;
        }

        /// <summary>
        /// An empty object adds no row. Every value is stored in its string form, and empty or null
        /// values are stored as an empty string.
        /// </summary>
        private void f_dtt_tabla(string p_str_nombreTabla, JObject p_job_json, ref DataTable p_dtt_tabla, int p_int_fila)
        {
            if (p_job_json.HasValues)
            {
                p_dtt_tabla.Rows.Add(p_dtt_tabla.NewRow());
                for (JToken jNextCampo = p_job_json.First; jNextCampo != null; jNextCampo = jNextCampo.Next)
                {
                    // The cast holds because every child of a JObject is a JProperty.
                    string p_name = ((JProperty)jNextCampo).Name;
                    if (!p_dtt_tabla.Columns.Contains(p_name))
                    {
                        p_dtt_tabla.Columns.Add(p_name);
                    }
                    if (!string.IsNullOrEmpty(((JProperty)jNextCampo).Value.ToString()))
                    {
                        p_dtt_tabla.Rows[p_int_fila][p_name] = ((JProperty)jNextCampo).Value.ToString();
                    }
                    else
                    {
                        p_dtt_tabla.Rows[p_int_fila][p_name] = "";
                    }
                }
            }
        }

        #region Campos OT
        /// <summary>
        /// For each OT entry with an id_equipo, copies sucursal, client, zona and ubicacion from
        /// the equipment record. A blank or missing fecha_fh is set to today's date as dd/MM/yyyy.
        /// </summary>
        private void f_adicionarCamposJSON_OT(ref JObject p_job_OTs)
        {
            foreach (JObject jsonOT in p_job_OTs["doc_documento_ot"])
            {
                // An unknown equipment id makes Rows[0] throw. Add also throws if the request
                // already contains any of the four copied keys.
                if(!string.IsNullOrWhiteSpace(jsonOT["id_equipo"]?.ToString()))
                {
                    DataRow dtrEquipo = samcore.FabricaEquipo.f_str_CrearEquipo(this.m_int_idUsuario, this.m_str_eid)
                        .f_dta_ConsultarEquipo(string.Format("id = {0}", (int)jsonOT["id_equipo"]), "", "id, id_sucursal, id_tercero, id_zona, ubicacion", this.m_str_eid).Rows[0];
                    jsonOT.Add("id_sucursal", (int)dtrEquipo["id_sucursal"]);
                    jsonOT.Add("id_tercero_cliente", (int)dtrEquipo["id_tercero"]);
                    jsonOT.Add("id_zona", (int)dtrEquipo["id_zona"]);
                    jsonOT.Add("direccionUbicacion", dtrEquipo["ubicacion"].ToString());
                }
                if (string.IsNullOrEmpty(jsonOT["fecha_fh"]?.ToString()))
                {
                    // A blank fecha_fh key is removed first because Add rejects a property that
                    // already exists.
                    if (jsonOT.ContainsKey("fecha_fh"))
                    {
                        jsonOT.Remove("fecha_fh");
                    }
                    jsonOT.Add("fecha_fh", DateTime.Today.ToString("dd/MM/yyyy"));
                }
            }
        }

        #region Crear Documento OT
        /// <summary>
        /// Adds a one-row usuario table with the current user id to the data set. The set is then
        /// sent as XML to docsSamm.asmx under the sitioSammWeb address. A three-part reply moves
        /// OTs to state NUE before the reference and id are wrapped; any other reply becomes the
        /// message with id 0.
        /// </summary>
        private JObject f_job_crearDocumento(DataSet p_dts_datosDoc)
        {
            string p_str_respuestaSoap;

            // Crear registro lista_usuariosEntreDocumento
            DataTable dtt_usuario = new DataTable();
            dtt_usuario.TableName = "usuario";
            dtt_usuario.Columns.Add("id");
            dtt_usuario.Rows.Add(dtt_usuario.NewRow());
            dtt_usuario.Rows[0]["id"] = this.m_int_idUsuario;
            p_dts_datosDoc.Tables.Add(dtt_usuario);
            BRIVINEX.SAMM_docs.docsSamm ws_docs = new BRIVINEX.SAMM_docs.docsSamm();
            string ws_address = System.Web.Configuration.WebConfigurationManager.AppSettings["sitioSammWeb"];
            ws_docs.Url = ws_address + "servicios/cli/docsSamm.asmx";
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(p_dts_datosDoc.GetXml());
            p_str_respuestaSoap = ws_docs.f_str_documento(doc.DocumentElement);

            if (p_str_respuestaSoap.Contains("|") && p_str_respuestaSoap.Split('|').Length == 3) // todo bien
            {
                s_cambiarestadoOT(p_str_respuestaSoap);
                string[] respuesta = p_str_respuestaSoap.Split('|');
                return a_miscelaneaWS.f_job_armarRespuesta(respuesta[1], p_str_respuestaSoap, int.Parse(respuesta[2]));
            }
            return a_miscelaneaWS.f_job_armarRespuesta(string.Empty, p_str_respuestaSoap, 0);
        }

        /// <summary>
        /// Only references starting with OTT are moved to the NUE state. The document id is taken
        /// from the third part of the reply.
        /// </summary>
        private void s_cambiarestadoOT(string p_str_respuestaSoap)
        {
            if (p_str_respuestaSoap.Split('|')[1].StartsWith("OTT")) // Es ot
            {
                samm_logica.Documento.f_str_cambiarEstadoDocumentoyReplicarItems(new capadatos.samm_datos.doc_documento(int.Parse(p_str_respuestaSoap.Split('|')[2]), m_int_idUsuario)
                { a_int_id_estadoTipoDocumento = samm_logica.Documento.f_int_estadoDocumento("NUE", (int)enu_tipoDocumento.OT, m_str_eid) }, m_str_eid, m_str_eid, m_str_eid, m_str_uid, m_int_idUsuario);

            }
        }
        #endregion Crear Documento OT

        #endregion Campos OT

        #region Crear Solicitud
        /// <summary>
        /// Performs the same enrichment as for OTs, with two differences: the address goes under
        /// direccion, and telefono comes from the equipment's telefonoContacto. A missing
        /// fechaSugerida_fh becomes 01/01/1900 and a missing solucionTelefonica becomes false.
        /// </summary>
        private void f_adicionarCamposJSON_SOL(ref JObject p_job_SOLs)
        {
            foreach (JObject jsonSOL in p_job_SOLs["doc_documento_solicitud"])
            {
                if (!string.IsNullOrWhiteSpace(jsonSOL["id_equipo"]?.ToString()))
                {
                    DataRow dtrEquipo = samcore.FabricaEquipo.f_str_CrearEquipo(this.m_int_idUsuario, this.m_str_eid)
                        .f_dta_ConsultarEquipo(string.Format("id = {0}", (int)jsonSOL["id_equipo"]), "", "id, id_sucursal, id_tercero, id_zona, ubicacion, telefonoContacto", this.m_str_eid).Rows[0];
                    jsonSOL.Add("id_sucursal", (int)dtrEquipo["id_sucursal"]);
                    jsonSOL.Add("id_tercero_cliente", (int)dtrEquipo["id_tercero"]);
                    jsonSOL.Add("id_zona", (int)dtrEquipo["id_zona"]);
                    jsonSOL.Add("direccion", dtrEquipo["ubicacion"].ToString());
                    jsonSOL.Add("telefono", dtrEquipo["telefonoContacto"].ToString());
                }
                if (string.IsNullOrEmpty(jsonSOL["fecha_fh"]?.ToString()))
                {
                    if (jsonSOL.ContainsKey("fecha_fh"))
                    {
                        jsonSOL.Remove("fecha_fh");
                    }
                    jsonSOL.Add("fecha_fh", DateTime.Today.ToString("dd/MM/yyyy"));
                }
                // Each default is added only when the value is missing or empty, after removing an
                // empty key so that Add does not throw.
                if (string.IsNullOrEmpty(jsonSOL["fechaSugerida_fh"]?.ToString()))
                {
                    if (jsonSOL.ContainsKey("fechaSugerida_fh"))
                    {
                        jsonSOL.Remove("fechaSugerida_fh");
                    }
                    jsonSOL.Add("fechaSugerida_fh", new DateTime(1900, 1, 1).ToString("dd/MM/yyyy"));
                }
                if (string.IsNullOrEmpty(jsonSOL["solucionTelefonica"]?.ToString()))
                {
                    if (jsonSOL.ContainsKey("solucionTelefonica"))
                    {
                        jsonSOL.Remove("solucionTelefonica");
                    }
                    jsonSOL.Add("solucionTelefonica", false);
                }
            }
        }
        #endregion
    }
}
