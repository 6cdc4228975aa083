using System;
using System.Data;
using System.Linq;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    public interface IDocumentoServicio
    {
        int f_int_obtenerIdEstadoDocumentoXOrdenUltimoCatalogo(int p_int_idOT, string p_str_actividades);
    }

    public static partial class FabricaDocumentos
    {
        public static IDocumentoServicio obtenerDocumentoServicio(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new DocumentoServicio(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    /// <summary>The service (OT) documents.</summary>
    public partial class DocumentoServicio : IDocumentoServicio
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid, m_str_uid;

        public DocumentoServicio(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>
        /// The state the OT moves to for the activities done so far [{id (catalogue), orden}]: the state (cat_catalogo.id_estadoTipoDocumento)
        /// of the activity with the highest order; 0 when it sets none or the OT already is in it.
        /// </summary>
        public int f_int_obtenerIdEstadoDocumentoXOrdenUltimoCatalogo(int p_int_idOT, string p_str_actividades)
        {
            JObject ultima = JArray.Parse(p_str_actividades).OfType<JObject>().Where(a => a["id"] != null && a["id"].ToString() != "")
                .OrderBy(a => (double?)a["orden"] ?? 0).LastOrDefault();
            if (ultima == null)
                return 0;
            DataTable estado = tablas.f_dtt_ejecutarParametros("select coalesce(c.id_estadoTipoDocumento, 0) from cat_catalogo c join doc_documento d on d.id = @p1 "
                + "where c.id = @p0 and coalesce(d.id_estadoTipoDocumento, 0) <> coalesce(c.id_estadoTipoDocumento, 0)", (int)ultima["id"], p_int_idOT);
            return estado.Rows.Count == 0 ? 0 : Convert.ToInt32(estado.Rows[0][0]);
        }
    }
}
