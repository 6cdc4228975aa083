using System;
using System.Data;
using capadatos.samm_datos;

namespace samm_logica
{
    /// <summary>The rules of documents: their states and the state history (doc_documento_estadoTipoDocumento).</summary>
    public partial class Documento
    {
        /// <summary>The id of the state of that code for that document type (0 when there is none).</summary>
        public static int f_int_estadoDocumento(string p_str_codigoEstado, int p_int_idTipoDocumento, string p_str_eid)
        {
            DataTable estado = tablas.f_dtt_ejecutarParametros("select id from doc_estadoTipoDocumento where estadoTipoDocumento_codigo = @p0 and id_tipoDocumento = @p1",
                p_str_codigoEstado, p_int_idTipoDocumento);
            return estado.Rows.Count > 0 ? Convert.ToInt32(estado.Rows[0]["id"]) : 0;
        }

        /// <summary>The next number of a subtype's documents (doc_subtipoDocumento.consecutivo, counted up).</summary>
        public static int f_int_siguienteNumero(int p_int_idSubtipoDocumento)
        {
            tablas.f_lng_ejecutarNoConsulta("update doc_subtipoDocumento set consecutivo = consecutivo + 1 where id = @p0", p_int_idSubtipoDocumento);
            return Convert.ToInt32(tablas.f_dtt_ejecutarParametros("select consecutivo from doc_subtipoDocumento where id = @p0", p_int_idSubtipoDocumento).Rows[0][0]);
        }

        /// <summary>
        /// Puts the document in that state and records it, with its notes and date (now when DateTime.MinValue), in the
        /// state history. "" when it worked, else the error text.
        /// </summary>
        public string f_str_cambiarEstadoDocumentoAPI(ref doc_documento p_doc_documento, int p_int_idEstado, string p_str_eid, string p_str_uid, int p_int_idUsuario,
            string p_str_eidOrigen, string p_str_eidDestino, bool p_bol_replicar, string p_str_notas, DateTime p_dat_fecha,
            bool p_bol_notificar = false, object p_obj_1 = null, object p_obj_2 = null, object p_obj_3 = null, bool p_bol_validar = false, string p_str_origen = "", string p_str_sesion = "")
        {
            if (p_doc_documento.a_int_id == 0)
                return "error|No existe el documento";
            if (p_int_idEstado == 0)
                return "error|No existe el estado";
            p_doc_documento.a_int_id_estadoTipoDocumento = p_int_idEstado;
            string error = p_doc_documento.f_strActualizar();
            if (error != "")
                return error;
            return new doc_documento_estadoTipoDocumento(p_int_idUsuario)
            {
                a_int_id_documento = p_doc_documento.a_int_id,
                a_int_id_estadoTipoDocumento = p_int_idEstado,
                a_str_notas = p_str_notas,
                a_dat_fecha_creo = p_dat_fecha == DateTime.MinValue ? DateTime.Now : p_dat_fecha
            }.f_strInsertar(p_str_uid, p_str_eid);
        }

        /// <summary>Puts the document in the state it carries (a_int_id_estadoTipoDocumento).</summary>
        public static string f_str_cambiarEstadoDocumentoyReplicarItems(doc_documento p_doc_documento, string p_str_eid, string p_str_eidOrigen, string p_str_eidDestino, string p_str_uid, int p_int_idUsuario)
        {
            return new Documento().f_str_cambiarEstadoDocumentoAPI(ref p_doc_documento, p_doc_documento.a_int_id_estadoTipoDocumento, p_str_eid, p_str_uid, p_int_idUsuario,
                p_str_eidOrigen, p_str_eidDestino, true, "", DateTime.Now);
        }

        /// <summary>
        /// Saves the detail (items, doc_itemDocumento) of a document: for a work order made from a contract, the catalogue items the
        /// contract sets per visit (cnt_contratoCatalogo), once. "" when it worked, else the error text.
        /// </summary>
        public static string f_str_guardarDetalleDocumento(int p_int_idDocumento, string p_str_uid, string p_str_eid, int p_int_idUsuario, samcore.enu_tipoDocumento p_enu_tipo)
        {
            try
            {
                if (p_enu_tipo == samcore.enu_tipoDocumento.OT)
                    tablas.f_lng_ejecutarNoConsulta("insert into doc_itemDocumento (id_documento, item_codigo, item, cantidad, valorUnitario, valorTotal) "
                        + "select d.id, c.catalogo_codigo, c.catalogo, cc.cantidad, cc.valor, cc.cantidad * cc.valor from doc_documento d "
                        + "join cnt_contratoCatalogo cc on cc.id_contrato = d.id_contrato and cc.active = 1 join cat_catalogo c on c.id = cc.id_catalogo "
                        + "where d.id = @p0 and not exists (select 1 from doc_itemDocumento i where i.id_documento = d.id and i.item_codigo = c.catalogo_codigo)", p_int_idDocumento);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>Writes the document's total: the sum of the values of its items. "" when it worked, else the error text.</summary>
        public static string f_str_totalizarDocumento(int p_int_idDocumento, bool trigger, string p_str_eid, int p_int_idUsuario)
        {
            try
            {
                tablas.f_lng_ejecutarNoConsulta("update doc_documento set valorTotal = (select coalesce(sum(valorTotal), 0) from doc_itemDocumento where id_documento = @p0 and active = 1) where id = @p0", p_int_idDocumento);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
