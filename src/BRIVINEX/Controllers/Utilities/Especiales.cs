/*
 * Turns an approved quote into a work order. It loads the quote by id and copies its client,
 * equipment, branch, service reason, prefix-number label and active lines into a JObject. It then
 * passes that object to the OT creator that FabricaDocumentos returns for the user id, eid and uid
 * this object was built with. The creator replies with a status before a pipe, which becomes "" on
 * success or the message otherwise.
 */
using System;
using System.Data;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;
using samcore;

namespace BRIVINEX.Controllers.Utilities
{
    using BRIVINEX.Controllers.Clientes;

    public class Especiales : IEspeciales
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;
        private readonly string m_str_uid;

        public Especiales(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>
        /// After a quote is approved, creates the work order that carries it to SELVIRO: an OT of the subtype coded
        /// SELVIRO with the quote's client, equipment, branch, reason and lines, and the quote as its origin. "" when done.
        /// </summary>
        public string f_str_crearDocumentoSELVIRO(int p_int_idDocumento)
        {
            var cotizacion = new doc_documento_cotizacion(p_int_idDocumento, m_int_idUsuario);
            // A quote whose id reads as zero or below is reported as missing, and no order is
            // built.
            if (cotizacion.a_int_id <= 0)
                return "No existe la cotización " + p_int_idDocumento;
            JObject ot = new JObject {
                { "subtipodocumento", "SELVIRO" }, { "id_documento_origen", cotizacion.a_int_id },
                { "id_tercero_cliente", cotizacion.a_int_id_tercero_cliente > 0 ? (int?)cotizacion.a_int_id_tercero_cliente : null },
                { "id_equipo", cotizacion.a_int_id_equipo > 0 ? (int?)cotizacion.a_int_id_equipo : null },
                { "id_sucursal", cotizacion.a_int_id_sucursal > 0 ? (int?)cotizacion.a_int_id_sucursal : null },
                { "motivoServicio", cotizacion.a_str_motivoServicio },
                { "observaciones", "Cotización aprobada " + cotizacion.a_str_prefijo + "-" + cotizacion.a_int_documento_numero },
                { "doc_itemDocumento", JArray.FromObject(tablas.f_dtt_ejecutarParametros("select item_codigo, item, cantidad, valorUnitario from doc_itemDocumento where id_documento = @p0 and active = 1 order by id", cotizacion.a_int_id)) }
            };
            doc_documento_ot documento;
            string resultado = FabricaDocumentos.obtenerOrdenTrabajo(m_int_idUsuario, m_str_eid, m_str_uid).f_str_crearOT(ot, out documento);
            // For example, "ok|12" gives "" and "error|Sin equipo" gives "Sin equipo"; a reply
            // with no pipe comes back whole, because IndexOf gives -1.
            return resultado.StartsWith("ok|") ? "" : resultado.Substring(resultado.IndexOf('|') + 1);
        }
    }
}
