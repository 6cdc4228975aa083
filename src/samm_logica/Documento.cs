using System;
using System.Data;
using capadatos.samm_datos;
using samcore;

namespace samm_logica
{
    public class Documento
    {
        public Documento() { }

        /// <summary>Moves the document to a state of its type; "" when done, else the error.</summary>
        public string f_str_cambiarEstadoDocumentoAPI(ref doc_documento p_doc_documento, int p_int_idEstado, string p_str_eid, string p_str_uid, int p_int_idUsuario,
            string p_str_eid2, string p_str_eid3, bool p_bol_notificar, string p_str_notas, DateTime p_dat_fecha, bool p_bol_api = false, object p_obj_a = null,
            object p_obj_b = null, object p_obj_c = null, bool p_bol_validar = false, string p_str_origen = "", string p_str_sesion = "")
        {
            if (p_doc_documento == null || p_doc_documento.a_int_id == 0)
                return "noexist|No existe el documento";
            if (tablas.f_dtt_ejecutarParametros("select id from doc_estadoTipoDocumento where id = @p0 and id_tipoDocumento = @p1 and active = 1",
                p_int_idEstado, p_doc_documento.a_int_id_tipoDocumento).Rows.Count == 0)
                return "error|El estado " + p_int_idEstado + " no es del tipo del documento " + p_doc_documento.a_int_id;
            tablas.f_lng_ejecutarNoConsulta("update doc_documento set id_estadoTipoDocumento = @p0, fechaEstado_fh = @p1, id_usuario_modifico = @p2 where id = @p3",
                p_int_idEstado, p_dat_fecha, p_int_idUsuario, p_doc_documento.a_int_id);
            p_doc_documento = new doc_documento(p_doc_documento.a_int_id, p_int_idUsuario);
            return "";
        }

        /// <summary>Adds to the OT the contract item of the visit (its catalogue and value).</summary>
        public string f_str_insertarItemContrato(cnt_visitaFija p_cnt_visita, doc_documento_ot p_doc_ot, string p_str_uid, string p_str_eid, int p_int_idUsuario)
        {
            if (p_doc_ot.a_int_id == 0)
                return "error|La visita " + p_cnt_visita.a_int_id + " no tiene OT. ";
            var contratoEquipo = new cnt_contratoEquipo(p_cnt_visita.a_int_id_contratoEquipo, p_int_idUsuario);
            try
            {
                tablas.f_lng_ejecutarNoConsulta("insert into doc_itemDocumento (id_documento, id_catalogo, itemDocumento, cantidad, valorUnitario, valorTotal, uid, eid, id_usuario_creo) "
                    + "values (@p0, @p1, @p2, 1, @p3, @p3, @p4, @p5, @p6)", p_doc_ot.a_int_id, contratoEquipo.a_int_id_catalogo,
                    "Visita " + p_cnt_visita.a_dat_fecha_ff.ToString("yyyy-MM-dd"), contratoEquipo.a_dec_valor, p_str_uid, string.IsNullOrEmpty(p_str_eid) ? "01" : p_str_eid, p_int_idUsuario);
                return "";
            }
            catch (Exception ex)
            {
                return "error|" + ex.Message + " ";
            }
        }

        /// <summary>Recomputes the value of each item line of the document.</summary>
        public static string f_str_guardarDetalleDocumento(int p_int_idDocumento, string p_str_uid, string p_str_eid, int p_int_idUsuario, enu_tipoDocumento p_enu_tipo)
        {
            if (tablas.f_dtt_ejecutarParametros("select id from doc_documento where id = @p0 and id_tipoDocumento = @p1", p_int_idDocumento, (int)p_enu_tipo).Rows.Count == 0)
                return "error|No existe el documento " + p_int_idDocumento + " de tipo " + p_enu_tipo + ". ";
            tablas.f_lng_ejecutarNoConsulta("update doc_itemDocumento set valorTotal = cantidad * valorUnitario where id_documento = @p0 and active = 1", p_int_idDocumento);
            return "";
        }

        /// <summary>Writes in the document the total of its active items.</summary>
        public static string f_str_totalizarDocumento(int p_int_idDocumento, bool trigger, string p_str_eid, int p_int_idUsuario)
        {
            tablas.f_lng_ejecutarNoConsulta("update doc_documento set total = (select coalesce(sum(valorTotal), 0) from doc_itemDocumento where id_documento = @p0 and active = 1) where id = @p0", p_int_idDocumento);
            return "";
        }
    }
}
