using System;
using System.Data;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>What the call intake (Controllers.Servicios.Asisb.IngresoCall) asks of the documents' services.</summary>
    public partial class DocumentoServicio
    {
        /// <summary>The requests (solicitudes), read through view_doc_documento_solicitud.</summary>
        public DataTable f_dtt_consultarSolicitud(string p_str_where, string p_str_orden, string p_str_campos, string p_str_eid)
        {
            return doc_documento_solicitud.f_dttdoc_documento_solicitudes(p_str_where, p_str_orden, p_str_campos, p_str_eid);
        }

        /// <summary>
        /// Reopens a work order: {idOT, doc_documento_ot:{departamentoSolicitud (code), motivoServicio?, telefono?},
        /// doc_itemDocumento:{catalogo (code), cantidad}} makes a new OT of the same subtype, equipment, client, branch and
        /// service type, in its first state, with that item. Returns "ok|codigo|id", or the error text.
        /// </summary>
        public string f_str_crearReaperturaOT(string p_str_json)
        {
            try
            {
                JObject json = JObject.Parse(p_str_json);
                var original = new doc_documento_ot((int)json["idOT"], m_int_idUsuario);
                if (original.a_int_id == 0)
                    return "noexist|No existe la OT " + json["idOT"];
                JObject datos = (JObject)json["doc_documento_ot"];
                DataTable departamento = tablas.f_dtt_ejecutarParametros("select id from ort_departamentoSolicitud where departamentoSolicitud_codigo = @p0",
                    datos.Value<string>("departamentoSolicitud") ?? "");
                DataTable estado = tablas.f_dtt_ejecutarParametros("select id from doc_estadoTipoDocumento where id_tipoDocumento = @p0 and active = 1 order by orden, id limit 1", (int)enu_tipoDocumento.OT);
                var ot = new doc_documento_ot(m_int_idUsuario)
                {
                    a_int_id_subtipoDocumento = original.a_int_id_subtipoDocumento,
                    a_str_prefijo = original.a_str_prefijo,
                    a_int_documento_numero = (int)tablas.f_lng_ejecutarNoConsulta("update doc_subtipoDocumento set consecutivo = last_insert_id(consecutivo + 1) where id = @p0", original.a_int_id_subtipoDocumento),
                    a_dat_fecha_fh = DateTime.Now,
                    a_int_id_documento_origen = original.a_int_id,
                    a_int_id_tercero_cliente = original.a_int_id_tercero_cliente,
                    a_int_id_sucursal = original.a_int_id_sucursal,
                    a_int_id_equipo = original.a_int_id_equipo,
                    a_int_id_zona = original.a_int_id_zona,
                    a_int_id_tipoServicio = original.a_int_id_tipoServicio,
                    a_int_id_prioridadDocumento = original.a_int_id_prioridadDocumento,
                    a_int_id_departamentoSolicitud = departamento.Rows.Count > 0 ? Convert.ToInt32(departamento.Rows[0]["id"]) : original.a_int_id_departamentoSolicitud,
                    a_str_telefono = datos.Value<string>("telefono") ?? original.a_str_telefono,
                    a_str_contacto = original.a_str_contacto,
                    a_str_direccionUbicacion = original.a_str_direccionUbicacion,
                    a_str_motivoServicio = datos.Value<string>("motivoServicio") ?? original.a_str_motivoServicio
                };
                ot.a_str_documento_codigo = ot.a_str_prefijo + "-" + ot.a_int_documento_numero;
                if (estado.Rows.Count > 0)
                    ot.a_int_id_estadoTipoDocumento = Convert.ToInt32(estado.Rows[0]["id"]);
                string error = ot.f_strInsertar(m_str_uid, m_str_eid);
                if (error != "")
                    return "error|" + error;
                JObject item = json["doc_itemDocumento"] as JObject;
                if (item != null)
                {
                    DataTable catalogo = tablas.f_dtt_ejecutarParametros("select catalogo_codigo, catalogo from cat_catalogo where catalogo_codigo = @p0", item.Value<string>("catalogo") ?? "");
                    if (catalogo.Rows.Count == 0)
                        return "error|No existe el catálogo de la actividad de garantía '" + item["catalogo"] + "'|" + ot.a_int_id;
                    error = new doc_itemDocumento(m_int_idUsuario)
                    {
                        a_int_id_documento = ot.a_int_id,
                        a_str_item_codigo = catalogo.Rows[0]["catalogo_codigo"].ToString(),
                        a_str_item = catalogo.Rows[0]["catalogo"].ToString(),
                        a_dec_cantidad = item.Value<decimal?>("cantidad") ?? 1
                    }.f_strInsertar(m_str_uid, m_str_eid);
                    if (error != "")
                        return "error|" + error;
                }
                return "ok|" + ot.a_str_documento_codigo + "|" + ot.a_int_id;
            }
            catch (Exception ex)
            {
                return "error|" + ex.Message;
            }
        }
    }
}
