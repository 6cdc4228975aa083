using System;
using System.Data;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    public interface ISolicitud
    {
        DataTable f_dtt_consultarSolicitud(string p_str_where, string p_str_orden, string p_str_campos, string p_str_eid);
    }

    public interface IOrdenTrabajo
    {
        string f_str_crearReaperturaOT(string p_str_json);
    }

    public static partial class FabricaDocumentos
    {
        public static ISolicitud obtenerSolicitud(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new Solicitud(p_int_idUsuario, p_str_eid, p_str_uid);
        }

        public static IOrdenTrabajo obtenerOrdenTrabajo(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new OrdenTrabajo(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    /// <summary>The requests (solicitudes), read through view_doc_documento_solicitud.</summary>
    public partial class Solicitud : ISolicitud
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid, m_str_uid;

        public Solicitud(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        public DataTable f_dtt_consultarSolicitud(string p_str_where, string p_str_orden, string p_str_campos, string p_str_eid)
        {
            return doc_documento_solicitud.f_dttdoc_documento_solicitudes(p_str_where, p_str_orden, p_str_campos, p_str_eid);
        }
    }

    /// <summary>The work orders (OT).</summary>
    public partial class OrdenTrabajo : IOrdenTrabajo
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid, m_str_uid;

        public OrdenTrabajo(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>
        /// Reopens a work order: {idOT, doc_documento_ot:{departamentoSolicitud (code), motivoServicio?, contacto?, telefono?},
        /// doc_itemDocumento:{catalogo (code), cantidad}} makes a new OT of the same subtype, equipment, client and branch, in state NUE,
        /// with that item. Returns "ok|codigo|id", or the error text.
        /// </summary>
        public string f_str_crearReaperturaOT(string p_str_json)
        {
            try
            {
                JObject json = JObject.Parse(p_str_json);
                var original = new doc_documento_ot((int)json["idOT"], m_int_idUsuario);
                if (original.a_int_id == 0)
                    return "error|No existe la OT " + json["idOT"];
                JObject datos = (JObject)json["doc_documento_ot"];
                DataTable departamento = tablas.f_dtt_ejecutarParametros("select id from ort_departamentoSolicitud where departamentoSolicitud_codigo = @p0",
                    datos.Value<string>("departamentoSolicitud") ?? "");
                int numero = samm_logica.Documento.f_int_siguienteNumero(original.a_int_id_subtipoDocumento);
                var ot = new doc_documento_ot(m_int_idUsuario)
                {
                    a_int_id_subtipoDocumento = original.a_int_id_subtipoDocumento,
                    a_str_prefijo = original.a_str_prefijo,
                    a_int_documento_numero = numero,
                    a_str_documento_codigo = original.a_str_prefijo + "-" + numero,
                    a_dat_fecha_fh = DateTime.Now,
                    a_int_id_estadoTipoDocumento = samm_logica.Documento.f_int_estadoDocumento("NUE", (int)enu_tipoDocumento.OT, m_str_eid),
                    a_int_id_prioridadDocumento = original.a_int_id_prioridadDocumento,
                    a_int_id_tercero_cliente = original.a_int_id_tercero_cliente,
                    a_int_id_sucursal = original.a_int_id_sucursal,
                    a_int_id_equipo = original.a_int_id_equipo,
                    a_int_id_tipoServicio = original.a_int_id_tipoServicio,
                    a_int_id_departamentoSolicitud = departamento.Rows.Count > 0 ? Convert.ToInt32(departamento.Rows[0]["id"]) : original.a_int_id_departamentoSolicitud,
                    a_str_telefono = datos.Value<string>("telefono") ?? original.a_str_telefono,
                    a_str_direccion = original.a_str_direccion,
                    a_str_motivoServicio = datos.Value<string>("motivoServicio") ?? original.a_str_motivoServicio,
                    a_int_id_documento_origen = original.a_int_id
                };
                string error = ot.f_strInsertar(m_str_uid, m_str_eid);
                if (error != "")
                    return error;
                JObject item = json["doc_itemDocumento"] as JObject;
                if (item != null)
                {
                    DataTable catalogo = tablas.f_dtt_ejecutarParametros("select catalogo_codigo, catalogo from cat_catalogo where catalogo_codigo = @p0", item.Value<string>("catalogo") ?? "");
                    if (catalogo.Rows.Count == 0)
                        return "error|No existe el catálogo " + item["catalogo"] + "|" + ot.a_int_id;
                    tablas.f_lng_ejecutarNoConsulta("insert into doc_itemDocumento (id_documento, item_codigo, item, cantidad) values (@p0, @p1, @p2, @p3)",
                        ot.a_int_id, catalogo.Rows[0]["catalogo_codigo"], catalogo.Rows[0]["catalogo"], item.Value<decimal?>("cantidad") ?? 1);
                }
                return "ok|" + ot.a_str_documento_codigo + "|" + ot.a_int_id;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
