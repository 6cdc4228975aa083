using System.Data;
using capadatos.samm_datos;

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
    }
}
