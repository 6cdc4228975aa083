using System.Collections.Generic;
using System.Data;
using System.Linq;
using capadatos.samm_datos;
using samcore.Modelos.Documentos;

namespace samcore
{
    public static partial class FabricaDocumentos
    {
        public static IDocumentoServicio obtenerDocumentoServicio(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new DocumentoServicio(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    public partial interface IDocumentoServicio
    {
        /// <summary>The documents whose current state starts an integration point: the rows of
        /// syn_puntoIntegracion_estadoTipoDocumento with idRolEstado 0 (1 and 2 are the states after a good or failed send).</summary>
        List<DocumentosASincronizar> f_objV_obtenerDocumentosASincronizar();
    }

    public partial class DocumentoServicio : IDocumentoServicio
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;
        private readonly string m_str_uid;

        public DocumentoServicio(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        public List<DocumentosASincronizar> f_objV_obtenerDocumentosASincronizar()
        {
            return tablas.f_dtt_ejecutarParametros(
                "select d.id, p.id_puntoIntegracion from doc_documento d join syn_puntoIntegracion_estadoTipoDocumento p"
                + " on p.id_estadoTipoDocumento = d.id_estadoTipoDocumento and p.idRolEstado = 0 where d.eid = @p0 order by d.id", m_str_eid)
                .Rows.Cast<DataRow>()
                .Select(r => new DocumentosASincronizar { id_documento = System.Convert.ToInt32(r["id"]), id_puntoIntegracion = System.Convert.ToInt32(r["id_puntoIntegracion"]) })
                .ToList();
        }
    }
}
