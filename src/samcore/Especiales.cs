using System;
using System.Data;
using capadatos.samm_datos;

namespace samcore
{
    /// <summary>Customer-specific steps of the document flow.</summary>
    public interface IEspeciales
    {
        string f_str_crearDocumentoSELVIRO(int p_int_idDocumento);
    }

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
        /// After the client approves a quote: the follow-up document that goes to SELVIRO, of the subtype the general
        /// parameter subtipoDocumentoSELVIRO (module documentos) names, with the case document as its origin and its
        /// client, equipment, branch and reason. Nothing to create where the parameter is not set, or once created.
        /// "" when it worked, else the error.
        /// </summary>
        public string f_str_crearDocumentoSELVIRO(int p_int_idDocumento)
        {
            string subtipo = Aplicacion.f_str_parametroGeneral("subtipoDocumentoSELVIRO", "documentos", m_str_eid);
            if (subtipo == "")
                return "";
            try
            {
                if (tablas.f_dtt_ejecutarParametros("select id from doc_documento where id = @p0", p_int_idDocumento).Rows.Count == 0)
                    return "error|No existe el documento " + p_int_idDocumento;
                if (tablas.f_dtt_ejecutarParametros("select id from doc_documento where id_documento_origen = @p0 and id_subtipoDocumento = @p1",
                    p_int_idDocumento, subtipo).Rows.Count > 0)
                    return "";
                tablas.f_lng_ejecutarNoConsulta(
                    "insert into doc_documento (id_subtipoDocumento, id_documento_origen, id_tercero_cliente, id_equipo, id_sucursal, motivoServicio, uid, eid, id_usuario_creo) "
                    + "select @p0, id, id_tercero_cliente, id_equipo, id_sucursal, motivoServicio, @p1, eid, @p2 from doc_documento where id = @p3",
                    subtipo, m_str_uid, m_int_idUsuario, p_int_idDocumento);
                return "";
            }
            catch (Exception ex)
            {
                return "error|" + ex.Message;
            }
        }
    }
}
