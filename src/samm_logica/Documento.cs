using System;
using capadatos.samm_datos;

namespace samm_logica
{
    /// <summary>The rules of documents: their states and the state history (doc_documento_estadoTipoDocumento).</summary>
    public partial class Documento
    {
        /// <summary>
        /// Puts the document in that state and records it, with its notes and date (now when none is given), in the state history.
        /// "" when it worked, else the error text.
        /// </summary>
        public string f_str_cambiarEstadoDocumento(ref doc_documento p_doc_documento, int p_int_idEstado, string p_str_eid, string p_str_uid, int p_int_idUsuario,
            string p_str_eidOrigen, string p_str_eidDestino, string p_str_notas, DateTime p_dat_fecha, bool p_bol_notificar, object p_obj_referencia)
        {
            if (p_doc_documento.a_int_id == 0)
                return "error|No existe el documento";
            p_doc_documento.a_int_id_estadoTipoDocumento = p_int_idEstado;
            string error = p_doc_documento.f_strActualizar();
            if (error != "")
                return error;
            try
            {
                tablas.f_lng_ejecutarNoConsulta("insert into doc_documento_estadoTipoDocumento (id_documento, id_estadoTipoDocumento, notas, fecha_fh, id_usuario_creo) values (@p0, @p1, @p2, @p3, @p4)",
                    p_doc_documento.a_int_id, p_int_idEstado, p_str_notas, p_dat_fecha.Year <= 1900 ? DateTime.Now : p_dat_fecha, p_int_idUsuario);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
