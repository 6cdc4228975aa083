using System;
using System.Data;
using System.Linq;
using capadatos.samm_datos;

namespace samm_logica
{
    /// <summary>The states of the documents: finding a state by code and moving a document to it.</summary>
    public class Documento
    {
        /// <summary>The id of the active state of that code for a document kind (0 when there is none).</summary>
        public static int f_int_estadoDocumento(string p_str_codigo, int p_int_idTipoDocumento, string p_str_eid)
        {
            DataTable estado = tablas.f_dtt_ejecutarParametros("select id from doc_estadoTipoDocumento where estadoTipoDocumento_codigo = @p0 and id_tipoDocumento = @p1 and active = 1 order by id limit 1",
                p_str_codigo, p_int_idTipoDocumento);
            return estado.Rows.Count == 0 ? 0 : Convert.ToInt32(estado.Rows[0][0]);
        }

        /// <summary>
        /// Moves the document to the state set on it and, when it has no lines of its own, copies the active lines of
        /// the document it comes from (id_documento_origen). "" when done, else the error.
        /// </summary>
        public static string f_str_cambiarEstadoDocumentoyReplicarItems(doc_documento p_doc_documento, string p_str_eid, string p_str_eidOrigen, string p_str_eidDestino, string p_str_uid, int p_int_idUsuario)
        {
            string error = new Documento().f_str_cambiarEstadoDocumento(ref p_doc_documento, p_doc_documento.a_int_id_estadoTipoDocumento, p_str_eid, p_str_uid, p_int_idUsuario, p_str_eidOrigen, p_str_eidDestino, "Cambio de estado");
            if (error != "" || p_doc_documento.a_int_id_documento_origen <= 0
                || tablas.f_dtt_ejecutarParametros("select id from doc_itemDocumento where id_documento = @p0 and active = 1", p_doc_documento.a_int_id).Rows.Count > 0)
                return error;
            foreach (DataRow linea in tablas.f_dtt_ejecutarParametros("select id from doc_itemDocumento where id_documento = @p0 and active = 1 order by id", p_doc_documento.a_int_id_documento_origen).Rows)
            {
                var origen = new doc_itemDocumento(Convert.ToInt32(linea["id"]), p_int_idUsuario);
                error += new doc_itemDocumento(p_int_idUsuario)
                {
                    a_int_id_documento = p_doc_documento.a_int_id, a_str_item_codigo = origen.a_str_item_codigo, a_str_item = origen.a_str_item,
                    a_dec_cantidad = origen.a_dec_cantidad, a_dec_valorUnitario = origen.a_dec_valorUnitario, a_dec_valorTotal = origen.a_dec_valorTotal
                }.f_strInsertar(p_str_uid, p_str_eid);
            }
            return error;
        }

        /// <summary>
        /// Moves the document to the state, keeps the message on it and in its history's mensaje and notas (with the date given, else now),
        /// and mails the recipients of p_dtt_email (column email) when p_bol_notificar, with the files attached.
        /// "" when done, else the error.
        /// </summary>
        public string f_str_cambiarEstadoDocumento(ref doc_documento p_doc_documento, int p_int_idEstado, string p_str_eid, string p_str_uid, int p_int_idUsuario,
            string p_str_eidOrigen, string p_str_eidDestino, string p_str_mensaje, DateTime? p_dat_fecha = null, bool p_bol_notificar = false,
            DataTable p_dtt_email = null, string[] p_arr_adjuntos = null, string p_str_motivoEstadoCodigo = null)
        {
            p_doc_documento.a_int_id_estadoTipoDocumento = p_int_idEstado;
            p_doc_documento.a_str_mensajeEstado = p_str_mensaje;
            string error = p_doc_documento.f_strActualizar();
            if (error != "")
                return error;
            string[] correos = p_dtt_email == null ? new string[0] : p_dtt_email.Rows.Cast<DataRow>().Select(r => r["email"].ToString()).Where(c => c != "").ToArray();
            var historia = new doc_documento_estadoTipoDocumento(p_int_idUsuario)
            {
                a_int_id_documento = p_doc_documento.a_int_id,
                a_int_id_estadoTipoDocumento = p_int_idEstado,
                a_str_mensaje = p_str_mensaje,
                a_str_notas = p_str_mensaje,
                a_str_motivoEstado_codigo = p_str_motivoEstadoCodigo,
                a_str_email = string.Join(",", correos)
            };
            if (p_dat_fecha.HasValue && p_dat_fecha.Value.Year > 1900)
                historia.a_dat_fecha_creo = p_dat_fecha.Value;
            error = historia.f_strInsertar(p_str_uid, p_str_eid);
            if (error != "" || !p_bol_notificar || correos.Length == 0)
                return error;
            try
            {
                DataTable estado = tablas.f_dtt_ejecutarParametros("select estadoTipoDocumento from doc_estadoTipoDocumento where id = @p0", p_int_idEstado);
                samm_notificacion.Correo.s_enviar(correos, "Documento " + p_doc_documento.a_str_prefijo + "-" + p_doc_documento.a_int_documento_numero + ": " + (estado.Rows.Count > 0 ? estado.Rows[0][0] : ""),
                    p_str_mensaje, false, p_arr_adjuntos);
                return "";
            }
            catch (Exception ex)
            {
                return "No se pudo enviar el correo del cambio de estado: " + ex.Message;
            }
        }

        /// <summary>The state change the API asks for: the state must be one of the document's kind. "" when done, else the error.</summary>
        public string f_str_cambiarEstadoDocumentoAPI(ref doc_documento p_doc_documento, int p_int_idEstado, string p_str_eid, string p_str_uid, int p_int_idUsuario,
            string p_str_eidOrigen, string p_str_eidDestino, bool p_bol_notificar, string p_str_mensaje, DateTime p_dat_fecha, bool p_bol_api = false, DataTable p_dtt_email = null,
            string[] p_arr_adjuntos = null, object p_obj_otro = null, bool p_bol_validar = false, string p_str_motivoEstadoCodigo = null, string p_str_sesion = "")
        {
            if (p_doc_documento == null || p_doc_documento.a_int_id == 0)
                return "noexist|No existe el documento";
            if (tablas.f_dtt_ejecutarParametros("select id from doc_estadoTipoDocumento where id = @p0 and id_tipoDocumento = @p1 and active = 1",
                p_int_idEstado, p_doc_documento.a_int_id_tipodocumento()).Rows.Count == 0)
                return "error|El estado " + p_int_idEstado + " no es del tipo del documento " + p_doc_documento.a_int_id;
            return f_str_cambiarEstadoDocumento(ref p_doc_documento, p_int_idEstado, p_str_eid, p_str_uid, p_int_idUsuario, p_str_eidOrigen, p_str_eidDestino, p_str_mensaje,
                p_dat_fecha, p_bol_notificar, p_dtt_email, p_arr_adjuntos, string.IsNullOrEmpty(p_str_motivoEstadoCodigo) ? null : p_str_motivoEstadoCodigo);
        }

        /// <summary>Adds to the OT the contract line of the visit (its catalogue's code and the contract value).</summary>
        public string f_str_insertarItemContrato(cnt_visitaFija p_cnt_visita, doc_documento_ot p_doc_ot, string p_str_uid, string p_str_eid, int p_int_idUsuario)
        {
            if (p_doc_ot.a_int_id == 0)
                return "error|La visita " + p_cnt_visita.a_int_id + " no tiene OT. ";
            var contratoEquipo = new cnt_contratoEquipo(p_cnt_visita.a_int_id_contratoEquipo, p_int_idUsuario);
            DataTable catalogo = tablas.f_dtt_ejecutarParametros("select codigoInventario from cat_catalogo where id = @p0", contratoEquipo.a_int_id_catalogo);
            return new doc_itemDocumento(p_int_idUsuario)
            {
                a_int_id_documento = p_doc_ot.a_int_id, a_str_item_codigo = catalogo.Rows.Count == 0 ? null : catalogo.Rows[0][0].ToString(),
                a_str_item = "Visita " + p_cnt_visita.a_dat_fecha_ff.ToString("yyyy-MM-dd"), a_dec_cantidad = 1, a_dec_valorUnitario = contratoEquipo.a_dec_valor, a_dec_valorTotal = contratoEquipo.a_dec_valor
            }.f_strInsertar(p_str_uid, p_str_eid);
        }

        /// <summary>Recomputes the value of each line of the document, which must be of that kind.</summary>
        public static string f_str_guardarDetalleDocumento(int p_int_idDocumento, string p_str_uid, string p_str_eid, int p_int_idUsuario, samcore.enu_tipoDocumento p_enu_tipo)
        {
            if (tablas.f_dtt_ejecutarParametros("select d.id from doc_documento d join doc_subtipoDocumento s on s.id = d.id_subtipoDocumento where d.id = @p0 and s.id_tipoDocumento = @p1",
                p_int_idDocumento, (int)p_enu_tipo).Rows.Count == 0)
                return "error|No existe el documento " + p_int_idDocumento + " de tipo " + p_enu_tipo + ". ";
            tablas.f_lng_ejecutarNoConsulta("update doc_itemDocumento set valorTotal = cantidad * valorUnitario where id_documento = @p0 and active = 1", p_int_idDocumento);
            return "";
        }

        /// <summary>Writes in the document the total of its active lines.</summary>
        public static string f_str_totalizarDocumento(int p_int_idDocumento, bool trigger, string p_str_eid, int p_int_idUsuario)
        {
            tablas.f_lng_ejecutarNoConsulta("update doc_documento set valorTotal = (select coalesce(sum(valorTotal), 0) from doc_itemDocumento where id_documento = @p0 and active = 1) where id = @p0", p_int_idDocumento);
            return "";
        }

        /// <summary>Totals an item (planned with p_bol_planeado, else executed) and writes it; "" when done, else the error.</summary>
        public static string f_str_guardarItemDocumento(ref doc_itemDocumento p_itm_item, bool p_bol_planeado, string p_str_uid, string p_str_eid, int p_int_idUsuario,
            bool p_bol_x, int p_int_x, string p_str_x)
        {
            if (p_bol_planeado)
                p_itm_item.a_dbl_totalPlaneado = p_itm_item.a_dbl_cantidadPlaneado * p_itm_item.a_dbl_valorUnitarioPlaneado;
            else
                p_itm_item.a_dbl_totalEjecutado = p_itm_item.a_dbl_cantidadEjecutado * p_itm_item.a_dbl_valorUnitarioPlaneado;
            return p_itm_item.a_int_id == 0 ? p_itm_item.f_strInsertar(p_str_uid, p_str_eid) : p_itm_item.f_strActualizar();
        }
    }
}
