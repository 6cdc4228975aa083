/*
 * Turns JSON into doc_documento rows with their lines, attribute values and state history through
 * the registro classes, and answers integration queries by joining document, subtype, kind and
 * state. All queries go through tablas with positional @p parameters. Creation resolves every
 * lookup before the first insert, so a schema error writes nothing; after the document is
 * inserted, later failures are collected but the rows already written stay. The user, eid and uid
 * given to the constructor go into every insert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>
    /// Creates the documents of every kind from their JSON (a document's fields under their column names, its subtype
    /// by "subtipodocumento" code or id_subtipoDocumento, its state by "estadotipodocumento" code, else the first state of
    /// its kind, its lines under doc_itemDocumento and its attribute values under doc_documentoAtributo), lists them and
    /// moves them between states. A document is named outside by its docSAMM "tipo-subtipo-numero".
    /// </summary>
    public partial class DocumentoServicio : IDocumentoServicio, IDocumentoCotizable
    {
        /// <summary>
        /// Passed to every registro created here, so inserts stamp it as id_usuario_creo where the
        /// table has that column.
        /// </summary>
        private readonly int m_int_idUsuario;
        /// <summary>
        /// Stamped as eid on inserts, filters the sync listing, and is passed on to the state
        /// lookup and change.
        /// </summary>
        private readonly string m_str_eid;
        private readonly string m_str_uid;
        /// <summary>
        /// SQL text that needs the d, s and t aliases of m_str_joins; kind code OT, subtype code A
        /// and number 15 give OT-A-15.
        /// </summary>
        internal const string m_str_docSAMM = "concat(t.tipoDocumento_codigo, '-', s.subtipoDocumento_codigo, '-', d.documento_numero)";
        /// <summary>
        /// Begins with " from" so it can follow a select list; the state is a left join, so a
        /// stateless document still matches unless a filter names e's columns.
        /// </summary>
        internal const string m_str_joins = " from doc_documento d join doc_subtipoDocumento s on s.id = d.id_subtipoDocumento join doc_tipoDocumento t on t.id = s.id_tipoDocumento"
            + " left join doc_estadoTipoDocumento e on e.id = d.id_estadoTipoDocumento ";

        public DocumentoServicio(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        #region creacion
        /// <summary>
        /// Each creator makes an empty object of its kind, hands it to the caller through the out
        /// parameter even when creation fails, and fills it through f_str_crear.
        /// </summary>
        public string f_str_crearSolicitud(JObject p_job_item, out doc_documento_solicitud p_doc) { p_doc = new doc_documento_solicitud(m_int_idUsuario); return f_str_crear(p_job_item, p_doc, enu_tipoDocumento.solicitud); }
        public string f_str_crearOT(JObject p_job_item, out doc_documento_ot p_doc) { p_doc = new doc_documento_ot(m_int_idUsuario); return f_str_crear(p_job_item, p_doc, enu_tipoDocumento.ot); }
        public string f_str_crearCOT(JObject p_job_item, out doc_documento_cotizacion p_doc) { p_doc = new doc_documento_cotizacion(m_int_idUsuario); return f_str_crear(p_job_item, p_doc, enu_tipoDocumento.cotizacion); }
        public string f_str_crearEntrada(JObject p_job_item, out doc_documento_entrada p_doc) { p_doc = new doc_documento_entrada(m_int_idUsuario); return f_str_crear(p_job_item, p_doc, enu_tipoDocumento.entrada); }
        public string f_str_crearSalida(JObject p_job_item, out doc_documento_salida p_doc) { p_doc = new doc_documento_salida(m_int_idUsuario); return f_str_crear(p_job_item, p_doc, enu_tipoDocumento.salida); }
        public string f_str_crearGasto(JObject p_job_item, out doc_documento_gasto p_doc) { p_doc = new doc_documento_gasto(m_int_idUsuario); return f_str_crear(p_job_item, p_doc, enu_tipoDocumento.gasto); }
        public string f_str_crearAlquiler(JObject p_job_item, out doc_documento_alquiler p_doc) { p_doc = new doc_documento_alquiler(m_int_idUsuario); return f_str_crear(p_job_item, p_doc, enu_tipoDocumento.alquiler); }

        /// <summary>Creates one document of that kind; "ok|..." when created, else "schema|..." or "error|...".</summary>
        public string f_str_crear(JObject p_job_item, doc_documento p_doc, enu_tipoDocumento p_enu_tipo)
        {
            // Every failure, including JSON values that do not convert, ends as "error|" text
            // rather than an exception.
            try
            {
                // The code key wins over the id key; a numeric JSON value such as 3 becomes the
                // text "3".
                string subtipo = (p_job_item["subtipodocumento"] ?? p_job_item["id_subtipoDocumento"])?.ToString() ?? "";
                // The text matches either a code or the id written as text, among the kind's
                // active subtypes; when several match, the first row is used.
                DataTable dttSubtipo = tablas.f_dtt_ejecutarParametros("select id, prefijo from doc_subtipoDocumento where id_tipoDocumento = @p0 and active = 1 and (subtipoDocumento_codigo = @p1 or cast(id as char) = @p1)", (int)p_enu_tipo, subtipo);
                if (dttSubtipo.Rows.Count == 0)
                    return "schema|No existe el subtipo de documento '" + subtipo + "' para " + p_enu_tipo;
                string estado = p_job_item["estadotipodocumento"]?.ToString();
                // Without an estadotipodocumento key the code filter is dropped, and the active
                // state of lowest orden, then id, is taken; with one, that code is required.
                DataTable dttEstado = tablas.f_dtt_ejecutarParametros("select id from doc_estadoTipoDocumento where id_tipoDocumento = @p0 and active = 1"
                    + (estado == null ? "" : " and estadoTipoDocumento_codigo = @p1") + " order by orden, id limit 1", (int)p_enu_tipo, estado);
                // Only a named state that is not found is an error; with no state named and none
                // active for the kind, the document is created without a state.
                if (estado != null && dttEstado.Rows.Count == 0)
                    return "schema|No existe el estado '" + estado + "' para " + p_enu_tipo;

                // The subtype, state and prefix set further down come after this call, so they
                // overwrite whatever it put in those columns.
                GestionRegistro.s_asignarColumnas(p_doc, p_job_item, "doc_documento", "id_subtipoDocumento", "id_estadoTipoDocumento", "prefijo", "documento_numero");

                var items = new List<doc_itemDocumento>();
                // A missing or non-array doc_itemDocumento means no lines, and entries that are
                // not objects are skipped.
                foreach (JObject linea in (p_job_item["doc_itemDocumento"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    // A missing cantidad or valorUnitario gives 0, while text that is not a number
                    // makes Value<decimal> throw, which ends as "error|" before anything is
                    // written.
                    var item = new doc_itemDocumento(m_int_idUsuario)
                    {
                        a_str_item_codigo = linea["item_codigo"]?.ToString(),
                        a_str_item = linea["item"]?.ToString(),
                        a_dec_cantidad = linea["cantidad"]?.Value<decimal>() ?? 0,
                        a_dec_valorUnitario = linea["valorUnitario"]?.Value<decimal>() ?? 0
                    };
                    // The line total is computed, not read from JSON, and not rounded: 2 × 15.50
                    // gives 31.00.
                    item.a_dec_valorTotal = item.a_dec_cantidad * item.a_dec_valorUnitario;
                    items.Add(item);
                }
                var atributos = new List<doc_documentoAtributo>();
                // Every attribute code is checked before any insert, so one unknown code returns
                // the schema message with no rows written.
                foreach (JObject valor in (p_job_item["doc_documentoAtributo"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    string codigo = valor["atributo_codigo"]?.ToString();
                    DataTable dttAtributo = tablas.f_dtt_ejecutarParametros("select id from cat_atributo where atributo_codigo = @p0 and active = 1", codigo);
                    if (dttAtributo.Rows.Count == 0)
                        return "schema|No existe el atributo '" + codigo + "'";
                    atributos.Add(new doc_documentoAtributo(m_int_idUsuario) { a_int_id_atributo = Convert.ToInt32(dttAtributo.Rows[0][0]), a_str_valor = valor["valor"]?.ToString() });
                }

                // The first matching subtype row supplies both the id and the prefijo.
                int idSubtipo = Convert.ToInt32(dttSubtipo.Rows[0]["id"]);
                p_doc.a_int_id_subtipoDocumento = idSubtipo;
                p_doc.a_str_prefijo = dttSubtipo.Rows[0]["prefijo"].ToString();
                if (dttEstado.Rows.Count > 0)
                    p_doc.a_int_id_estadoTipoDocumento = Convert.ToInt32(dttEstado.Rows[0]["id"]);
                // With lines, the document total is their sum (31.00 and 10 give 41.00); with
                // none, it is left as it was.
                if (items.Count > 0)
                    p_doc.a_dec_valorTotal = items.Sum(i => i.a_dec_valorTotal);
                // If the document row fails, nothing else is written.
                string error = p_doc.f_strInsertar(m_str_uid, m_str_eid);
                if (error != "")
                    return "error|" + error;

                // Lines and attributes need the new id, so they go in after the document; their
                // errors are appended while the loops go on, and rows already inserted stay.
                foreach (doc_itemDocumento item in items)
                {
                    item.a_int_id_documento = p_doc.a_int_id;
                    error += item.f_strInsertar(m_str_uid, m_str_eid);
                }
                foreach (doc_documentoAtributo atributo in atributos)
                {
                    atributo.a_int_id_documento = p_doc.a_int_id;
                    error += atributo.f_strInsertar(m_str_uid, m_str_eid);
                }
                // A "Creación" history entry is written only when the document got a state id
                // above 0.
                if (p_doc.a_int_id_estadoTipoDocumento > 0)
                    error += new doc_documento_estadoTipoDocumento(m_int_idUsuario) { a_int_id_documento = p_doc.a_int_id, a_int_id_estadoTipoDocumento = p_doc.a_int_id_estadoTipoDocumento, a_str_mensaje = "Creación" }.f_strInsertar(m_str_uid, m_str_eid);
                if (error != "")
                    return "error|" + error;
                return "ok|Se creó el documento " + p_doc.a_str_prefijo + "-" + p_doc.a_int_documento_numero;
            }
            catch (Exception ex)
            {
                return "error|" + ex.Message;
            }
        }
        #endregion

        #region IDocumentoServicio
        /// <summary>
        /// Both queries share one filter and the same two parameters, so the lines are exactly
        /// those of the listed documents; a stateless document never matches, since the filter
        /// compares e's code. The tables are named doc_documento and doc_itemDocumento, and
        /// inactive lines are left out.
        /// </summary>
        public DataSet f_dts_documentosAEnviar(string p_str_subtipo, string p_str_estado)
        {
            string filtro = " where d.active = 1 and s.subtipoDocumento_codigo = @p0 and e.estadoTipoDocumento_codigo = @p1";
            DataTable documentos = tablas.f_dtt_ejecutarParametros("select d.id, " + m_str_docSAMM + " as documento_samm, d.documento_codigo, d.prefijo, d.documento_numero,"
                + " s.subtipoDocumento_codigo as subtipodocumento, e.estadoTipoDocumento_codigo as estadotipodocumento, d.fecha_fh, d.motivoServicio, d.observaciones, d.valorTotal"
                + m_str_joins + filtro + " order by d.id", p_str_subtipo, p_str_estado);
            documentos.TableName = "doc_documento";
            DataTable items = tablas.f_dtt_ejecutarParametros("select i.id, i.id_documento, i.item_codigo, i.item, i.cantidad, i.valorUnitario, i.valorTotal"
                + " from doc_itemDocumento i join (select d.id" + m_str_joins + filtro + ") d on d.id = i.id_documento where i.active = 1 order by i.id", p_str_subtipo, p_str_estado);
            items.TableName = "doc_itemDocumento";
            var datos = new DataSet();
            datos.Tables.Add(documentos);
            datos.Tables.Add(items);
            return datos;
        }

        /// <summary>
        /// Returns the docSAMM code only when exactly one active document has this
        /// documento_codigo; none or several give empty text.
        /// </summary>
        public string f_str_buscarDocumentoXcod(string p_str_codigo)
        {
            DataTable documentos = tablas.f_dtt_ejecutarParametros("select " + m_str_docSAMM + m_str_joins + " where d.active = 1 and d.documento_codigo = @p0", p_str_codigo);
            return documentos.Rows.Count == 1 ? documentos.Rows[0][0].ToString() : "";
        }

        /// <summary>
        /// The number is compared as text against documento_numero cast to char; only a single
        /// active match sets the out id, otherwise it is 0 and a message is returned.
        /// </summary>
        public string f_str_buscarDocumento(out int p_int_idDocumento, string p_str_tipo, string p_str_subtipo, string p_str_numero)
        {
            DataTable documentos = tablas.f_dtt_ejecutarParametros("select d.id" + m_str_joins + " where d.active = 1 and t.tipoDocumento_codigo = @p0 and s.subtipoDocumento_codigo = @p1 and cast(d.documento_numero as char) = @p2",
                p_str_tipo, p_str_subtipo, p_str_numero);
            p_int_idDocumento = documentos.Rows.Count == 1 ? Convert.ToInt32(documentos.Rows[0][0]) : 0;
            return p_int_idDocumento > 0 ? "" : "No existe el documento " + p_str_tipo + "-" + p_str_subtipo + "-" + p_str_numero;
        }

        /// <summary>
        /// Finds the document by its three codes, then the state id by code and the document's
        /// kind, stopping with a message at 0 or less; samm_logica.Documento makes the change, with
        /// email requested only when p_dtt_email is given.
        /// </summary>
        public string f_str_cambiarEstadoDocumento(string p_str_tipo, string p_str_subtipo, string p_str_numero, string p_str_mensaje, string p_str_codigoEstado, string p_str_documentoCodigo, string p_str_motivoEstadoCodigo, DataTable p_dtt_email)
        {
            int idDocumento;
            string error = f_str_buscarDocumento(out idDocumento, p_str_tipo, p_str_subtipo, p_str_numero);
            if (error != "")
                return error;
            doc_documento documento = new doc_documento(idDocumento, m_int_idUsuario);
            int idEstado = samm_logica.Documento.f_int_estadoDocumento(p_str_codigoEstado, documento.a_int_id_tipodocumento(), m_str_eid);
            if (idEstado <= 0)
                return "No existe el estado " + p_str_codigoEstado + " para los documentos de tipo " + p_str_tipo;
            return new samm_logica.Documento().f_str_cambiarEstadoDocumento(ref documento, idEstado, m_str_eid, m_str_uid, m_int_idUsuario, m_str_eid, m_str_eid, p_str_mensaje,
                null, p_dtt_email != null, p_dtt_email, null, p_str_motivoEstadoCodigo);
        }

        /// <summary>
        /// An unknown subtype id still returns an object, with null name and code and no campos;
        /// fields are the subtype's active attributes ordered by sa.orden, then id.
        /// </summary>
        public JObject f_job_listarCamposXSubtipo(int p_int_subtipo)
        {
            DataTable subtipo = tablas.f_dtt_ejecutarParametros("select subtipoDocumento, subtipoDocumento_codigo from doc_subtipoDocumento where id = @p0", p_int_subtipo);
            DataTable campos = tablas.f_dtt_ejecutarParametros("select a.id, a.atributo, a.atributo_codigo, a.tipo, sa.orden, sa.obligatorio from doc_subtipoDocumento_atributo sa"
                + " join cat_atributo a on a.id = sa.id_atributo where sa.id_subtipoDocumento = @p0 and sa.active = 1 and a.active = 1 order by sa.orden, a.id", p_int_subtipo);
            return new JObject {
                { "id_subtipoDocumento", p_int_subtipo },
                { "subtipoDocumento", subtipo.Rows.Count == 0 ? null : subtipo.Rows[0]["subtipoDocumento"].ToString() },
                { "subtipoDocumento_codigo", subtipo.Rows.Count == 0 ? null : subtipo.Rows[0]["subtipoDocumento_codigo"].ToString() },
                { "campos", JArray.FromObject(campos) }
            };
        }
        #endregion

        #region IDocumentoCotizable
        /// <summary>
        /// Returns an empty object unless the id names an active document of the cotizacion kind.
        /// </summary>
        public JObject f_job_obtenerDocumento_CamposMostrarApi(string p_str_id)
        {
            DataTable cotizacion = tablas.f_dtt_ejecutarParametros("select d.id, " + m_str_docSAMM + " as documento_samm, d.documento_codigo, d.prefijo, d.documento_numero,"
                + " s.subtipoDocumento_codigo as subtipodocumento, e.estadoTipoDocumento_codigo as estadotipodocumento, d.fecha_fh, d.id_tercero_cliente, d.id_equipo,"
                + " d.motivoServicio, d.observaciones, d.valorTotal" + m_str_joins + " where d.id = @p0 and s.id_tipoDocumento = @p1 and d.active = 1", p_str_id, (int)enu_tipoDocumento.cotizacion);
            if (cotizacion.Rows.Count == 0)
                return new JObject();
            // The table becomes an array of row objects, and its first element is the quotation,
            // to which its active lines are then added.
            JObject datos = (JObject)JArray.FromObject(cotizacion)[0];
            datos.Add("doc_itemDocumento", JArray.FromObject(tablas.f_dtt_ejecutarParametros("select item_codigo, item, cantidad, valorUnitario, valorTotal from doc_itemDocumento where id_documento = @p0 and active = 1 order by id", p_str_id)));
            return datos;
        }

        /// <summary>
        /// Takes any document id without checking its kind.
        /// </summary>
        public JObject f_job_atributosCotizacion(string p_str_id)
        {
            return new JObject { { "doc_documentoAtributo", JArray.FromObject(tablas.f_dtt_ejecutarParametros("select a.atributo_codigo, a.atributo, da.valor from doc_documentoAtributo da"
                + " join cat_atributo a on a.id = da.id_atributo where da.id_documento = @p0 and da.active = 1 order by da.id", p_str_id)) } };
        }

        /// <summary>
        /// The state the OT moves to for the activities done so far [{id (catalogue), orden}]: the state (cat_catalogo.id_estadoTipoDocumento)
        /// of the activity with the highest order; 0 when it sets none or the OT already is in it.
        /// </summary>
        public int f_int_obtenerIdEstadoDocumentoXOrdenUltimoCatalogo(int p_int_idOT, string p_str_actividades)
        {
            // Entries without an id, or with an empty one, are ignored, and a missing orden counts
            // as 0; OrderBy is stable, so the last among equal orders wins. For
            // [{id:4,orden:1},{id:7,orden:3},{id:9}] the choice is 7.
            JObject ultima = JArray.Parse(p_str_actividades).OfType<JObject>().Where(a => a["id"] != null && a["id"].ToString() != "")
                .OrderBy(a => (double?)a["orden"] ?? 0).LastOrDefault();
            if (ultima == null)
                return 0;
            // Null states count as 0 on both sides, so 0 comes back when the OT already has that
            // state, or when the OT or catalogue id matches no row.
            DataTable estado = tablas.f_dtt_ejecutarParametros("select coalesce(c.id_estadoTipoDocumento, 0) from cat_catalogo c join doc_documento d on d.id = @p1 "
                + "where c.id = @p0 and coalesce(d.id_estadoTipoDocumento, 0) <> coalesce(c.id_estadoTipoDocumento, 0)", (int)ultima["id"], p_int_idOT);
            return estado.Rows.Count == 0 ? 0 : Convert.ToInt32(estado.Rows[0][0]);
        }
        #endregion

        /// <summary>
        /// Reopens a work order as a child OT of it (Click's corrective plan): {idOT, doc_documento_ot{tipoServicio, tercero_proveedor,
        /// motivoServicio, fecha, compromisos, departamentoSolicitud (code)}, doc_itemDocumento{catalogo}, doc_documentoAtributo{documentoAtributo,
        /// id_atributo (code)}}; it keeps the parent's service type and, when none is given, its department.
        /// "ok|{code}|{id of the new OT}" or the error.
        /// </summary>
        public string f_str_crearReaperturaOT(string p_str_json)
        {
            // There is no try here, so unparsable JSON or an idOT that does not convert reaches
            // the caller as an exception.
            JObject datos = JObject.Parse(p_str_json);
            var padre = new doc_documento((int)datos["idOT"], m_int_idUsuario);
            // A parent id that matches no row leaves no values, so its id reads 0.
            if (padre.a_int_id == 0)
                return "No existe la OT " + datos["idOT"];
            // Without this section every field reads null: the supplier becomes 0 and the
            // department falls back to the parent's.
            JObject ot = (JObject)datos["doc_documento_ot"] ?? new JObject();
            DataTable proveedor = tablas.f_dtt_ejecutarParametros("select id from ter_tercero where tercero_codigo = @p0", (string)ot["tercero_proveedor"]);
            DataTable departamento = tablas.f_dtt_ejecutarParametros("select id from ort_departamentoSolicitud where departamentoSolicitud_codigo = @p0", (string)ot["departamentoSolicitud"]);
            // The child copies the parent's subtype, client, equipment, branch and service type,
            // and points to the parent both as its origin and through id_documento.
            var hija = new doc_documento_ot(m_int_idUsuario)
            {
                a_int_id_subtipoDocumento = padre.a_int_id_subtipoDocumento,
                a_int_id_documento_origen = padre.a_int_id,
                a_int_id_documento = padre.a_int_id,
                a_int_id_tercero_cliente = padre.a_int_id_tercero_cliente,
                a_int_id_equipo = padre.a_int_id_equipo,
                a_int_id_sucursal = padre.a_int_id_sucursal,
                a_str_motivoServicio = (string)ot["motivoServicio"],
                a_str_observaciones = (string)ot["compromisos"],
                a_int_id_tercero_proveedor = proveedor.Rows.Count > 0 ? Convert.ToInt32(proveedor.Rows[0]["id"]) : 0,
                a_int_id_tipoServicio = padre.a_int_id_tipoServicio,
                a_int_id_departamentoSolicitud = departamento.Rows.Count > 0 ? Convert.ToInt32(departamento.Rows[0]["id"]) : padre.a_int_id_departamentoSolicitud,
            };
            hija.a_str_prefijo = padre.a_str_prefijo;
            // The child shares the parent's prefix and takes the number given by
            // doc_subtipoDocumento.f_int_siguienteNumero for that subtype.
            hija.a_int_documento_numero = doc_subtipoDocumento.f_int_siguienteNumero(padre.a_int_id_subtipoDocumento);
            // Parent code OT-120 with number 45 gives OT-120-45.
            hija.a_str_documento_codigo = padre.a_str_documento_codigo + "-" + hija.a_int_documento_numero;
            // No state or history entry is written for the child, and an error comes back bare,
            // without the "error|" prefix.
            string error = hija.f_strInsertar(m_str_uid, m_str_eid);
            if (error != "")
                return error;
            // At most one catalogue line is added; a missing section or empty code skips it.
            string catalogo = (string)datos["doc_itemDocumento"]?["catalogo"];
            if (!string.IsNullOrEmpty(catalogo))
            {
                // When codigoInventario is not found, the line keeps catalogue id 0 and uses the
                // code as its text; a missing cantidad gives 0.
                DataTable cat = tablas.f_dtt_ejecutarParametros("select id, catalogo from cat_catalogo where codigoInventario = @p0", catalogo);
                error = new doc_itemDocumento(m_int_idUsuario)
                {
                    a_int_id_documento = hija.a_int_id,
                    a_int_id_catalogo = cat.Rows.Count > 0 ? Convert.ToInt32(cat.Rows[0]["id"]) : 0,
                    a_str_itemDocumento = cat.Rows.Count > 0 ? cat.Rows[0]["catalogo"].ToString() : catalogo,
                    a_str_item_codigo = catalogo,
                    a_dec_cantidad = (decimal?)datos["doc_itemDocumento"]["cantidad"] ?? 0,
                }.f_strInsertar(m_str_uid, m_str_eid);
                if (error != "")
                    return error;
            }
            // At most one attribute; an unknown code skips it without error.
            JObject atributo = (JObject)datos["doc_documentoAtributo"];
            if (atributo != null)
            {
                DataTable atr = tablas.f_dtt_ejecutarParametros("select id from cat_atributo where atributo_codigo = @p0", (string)atributo["id_atributo"]);
                if (atr.Rows.Count > 0)
                    error = new doc_documentoAtributo(m_int_idUsuario)
                    {
                        a_int_id_documento = hija.a_int_id,
                        a_int_id_atributo = Convert.ToInt32(atr.Rows[0]["id"]),
                        a_str_documentoAtributo = (string)atributo["documentoAtributo"],
                    }.f_strInsertar(m_str_uid, m_str_eid);
            }
            // Success gives ok|code|id, such as ok|OT-120-45|312; a failed attribute insert
            // returns its message, while the child and its line stay written.
            return error == "" ? "ok|" + hija.a_str_documento_codigo + "|" + hija.a_int_id : error;
        }
    }
}
