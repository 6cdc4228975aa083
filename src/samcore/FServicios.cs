using System.Data;
using capadatos.samm_datos;

namespace samcore
{
    /// <summary>The technicians' services, for the caller (eid, uid, idUsuario) they are made for.</summary>
    public static class FServicios
    {
        public static IServicios getServicios(string eid, string uid, int idUsuario) { return new Servicios(eid, uid, idUsuario); }
    }

    public interface IServicios
    {
        /// <summary>The open requests and work orders the user is responsible for or created.</summary>
        DataTable bandejaServicios();
        /// <summary>The checklist of a work order: its subtype's attributes (tipo 9 = value list) with the values recorded.</summary>
        DataTable listaChequeo(int idOT);
        /// <summary>The checklist of an equipment: the attributes of its catalogue that are not variables, with their current value.</summary>
        Newtonsoft.Json.Linq.JArray f_jar_obtenerListaChequeoXEquipo(int p_int_idEquipo);
    }

    public class Servicios : IServicios
    {
        private readonly string m_str_eid;
        private readonly string m_str_uid;
        private readonly int m_int_idUsuario;

        public Servicios(string p_str_eid, string p_str_uid, int p_int_idUsuario)
        {
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
            m_int_idUsuario = p_int_idUsuario;
        }

        public DataTable bandejaServicios()
        {
            return tablas.f_dtt_ejecutarParametros("select d.id, concat(t.tipoDocumento_codigo, '-', s.subtipoDocumento_codigo, '-', d.documento_numero) as documento_samm,"
                + " concat(d.prefijo, '-', d.documento_numero) as documento, d.documento_codigo, t.tipoDocumento_codigo as tipodocumento, s.subtipoDocumento_codigo as subtipodocumento,"
                + " e.estadoTipoDocumento_codigo as estadotipodocumento, e.estadoTipoDocumento as estado, d.fecha_fh, d.motivoServicio"
                + " from doc_documento d join doc_subtipoDocumento s on s.id = d.id_subtipoDocumento join doc_tipoDocumento t on t.id = s.id_tipoDocumento"
                + " left join doc_estadoTipoDocumento e on e.id = d.id_estadoTipoDocumento"
                + " where d.active = 1 and s.id_tipoDocumento in (@p1, @p2) and (e.esFinal = 0 or e.id is null)"
                + " and (d.id_usuario_responsable = @p0 or (d.id_usuario_responsable is null and d.id_usuario_creo = @p0)) order by d.fecha_fh, d.id",
                m_int_idUsuario, (int)enu_tipoDocumento.solicitud, (int)enu_tipoDocumento.ot);
        }

        public DataTable listaChequeo(int idOT)
        {
            return tablas.f_dtt_ejecutarParametros("select a.id, a.atributo, a.atributo_codigo, a.tipo, sa.orden, sa.obligatorio,"
                + " ifnull((select max(da.valor) from doc_documentoAtributo da where da.id_documento = d.id and da.id_atributo = a.id and da.active = 1), '') as valor"
                + " from doc_documento_ot d join doc_subtipoDocumento_atributo sa on sa.id_subtipoDocumento = d.id_subtipoDocumento and sa.active = 1"
                + " join cat_atributo a on a.id = sa.id_atributo and a.active = 1 where d.id = @p0 order by sa.orden, a.id", idOT);
        }

        public Newtonsoft.Json.Linq.JArray f_jar_obtenerListaChequeoXEquipo(int p_int_idEquipo)
        {
            if (tablas.f_dtt_ejecutarParametros("select id from equ_equipo where id = @p0", p_int_idEquipo).Rows.Count == 0)
                throw new System.ApplicationException("noexist|No existe el equipo " + p_int_idEquipo);
            return Newtonsoft.Json.Linq.JArray.FromObject(tablas.f_dtt_ejecutarParametros(
                "select a.id, a.atributo item, a.tipo, a.esObligatorio obligatorio, "
                + "(select x.equipoAtributo from equ_equipoAtributo x where x.id_equipo = e.id and x.id_atributo = a.id and x.active = 1 order by x.id desc limit 1) valorActual "
                + "from equ_equipo e join cat_catalogo_atributo ca on ca.id_catalogo = e.id_catalogo_equipo and ca.active = 1 "
                + "join cat_atributo a on a.id = ca.id_atributo and a.active = 1 and a.esVariable = 0 where e.id = @p0 order by ca.orden, a.id", p_int_idEquipo));
        }
    }
}
