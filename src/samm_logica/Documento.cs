using System;
using capadatos.samm_datos;

namespace samm_logica
{
    /// <summary>Business rules of documents (solicitudes, OTs).</summary>
    public partial class Documento
    {
        public Documento() { }

        /// <summary>Moves the document to the state given and records the change (message, date) in its history;
        /// "" = ok, else the error text. A date of 1900-01-01 (or none) means now.</summary>
        public string f_str_cambiarEstadoDocumento(ref doc_documento p_doc_documento, int p_int_idEstadoTipoDocumento, string p_str_eid, string p_str_uid,
            int p_int_idUsuario, string p_str_eidOrigen, string p_str_eidDestino, string p_str_mensaje, DateTime? p_dat_fecha = null, bool p_bol_notificar = true,
            object p_obj_correo = null, string[] p_arr_rutasReportes = null)
        {
            if (p_doc_documento == null || p_doc_documento.a_int_id <= 0)
                return "No existe el documento";
            doc_estadoTipoDocumento l_obj_estado = new doc_estadoTipoDocumento(p_int_idEstadoTipoDocumento);
            if (l_obj_estado.a_int_id <= 0)
                return "No existe el estado " + p_int_idEstadoTipoDocumento;
            p_doc_documento.a_int_id_estadoTipoDocumento = p_int_idEstadoTipoDocumento;
            string l_str_resultado = p_doc_documento.f_strActualizar();
            if (l_str_resultado != "")
                return l_str_resultado;
            DateTime l_dat_fecha = p_dat_fecha == null || p_dat_fecha.Value.Year <= 1900 ? DateTime.Now : p_dat_fecha.Value;
            var l_obj_historia = new doc_documento_estadoTipoDocumento(p_int_idUsuario)
            {
                a_int_id_documento = p_doc_documento.a_int_id,
                a_int_id_estadoTipoDocumento = p_int_idEstadoTipoDocumento,
                a_str_mensaje = p_str_mensaje,
                a_dat_fecha = l_dat_fecha
            };
            return l_obj_historia.f_strInsertar(p_str_uid, p_str_eid);
        }

        /// <summary>The id of the state with that code for the document type (0 when there is none).</summary>
        public static int f_int_estadoDocumento(string p_str_codigoEstado, int p_int_idTipoDocumento, string p_str_eid)
        {
            var l_dtt = tablas.f_dtt_ejecutarParametros("select id from doc_estadoTipoDocumento where estadoTipoDocumento_codigo = @p0 and id_tipoDocumento = @p1", p_str_codigoEstado, p_int_idTipoDocumento);
            return l_dtt.Rows.Count > 0 ? Convert.ToInt32(l_dtt.Rows[0]["id"]) : 0;
        }
    }
}
