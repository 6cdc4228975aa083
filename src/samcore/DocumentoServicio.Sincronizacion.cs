/*
 * Lists the active documents of this service's eid whose current state is mapped to an integration
 * point with idRolEstado 0, as pairs of document id and point id ordered by document id; a
 * document mapped to several points appears once per point.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using capadatos.samm_datos;
using samcore.Modelos.Documentos;

namespace samcore
{
    public partial class DocumentoServicio
    {
        public List<DocumentosASincronizar> f_objV_obtenerDocumentosASincronizar()
        {
            return tablas.f_dtt_ejecutarParametros(
                "select d.id, p.id_puntoIntegracion from doc_documento d join syn_puntoIntegracion_estadoTipoDocumento p"
                + " on p.id_estadoTipoDocumento = d.id_estadoTipoDocumento and p.idRolEstado = 0 where d.active = 1 and d.eid = @p0 order by d.id", m_str_eid)
                .Rows.Cast<DataRow>()
                .Select(r => new DocumentosASincronizar { id_documento = System.Convert.ToInt32(r["id"]), id_puntoIntegracion = System.Convert.ToInt32(r["id_puntoIntegracion"]) })
                .ToList();
        }
    }
}
