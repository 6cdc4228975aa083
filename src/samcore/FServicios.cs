using System;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    public interface IServicios
    {
        JArray f_jar_obtenerListaChequeoXEquipo(int p_int_idEquipo);
    }

    public static class FServicios
    {
        public static IServicios getServicios(string p_str_eid, string p_str_uid, int p_int_idUsuario)
        {
            return new GestionServicios(p_str_eid, p_str_uid, p_int_idUsuario);
        }
    }

    public class GestionServicios : IServicios
    {
        private readonly string m_str_eid;
        private readonly string m_str_uid;
        private readonly int m_int_idUsuario;

        public GestionServicios(string p_str_eid, string p_str_uid, int p_int_idUsuario)
        {
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
            m_int_idUsuario = p_int_idUsuario;
        }

        /// <summary>The checklist of an equipment: the attributes of its catalogue that are not variables, with their current value.</summary>
        public JArray f_jar_obtenerListaChequeoXEquipo(int p_int_idEquipo)
        {
            if (tablas.f_dtt_ejecutarParametros("select id from equ_equipo where id = @p0", p_int_idEquipo).Rows.Count == 0)
                throw new ApplicationException("noexist|No existe el equipo " + p_int_idEquipo);
            return JArray.FromObject(tablas.f_dtt_ejecutarParametros(
                "select a.id, a.atributo item, a.id_tipoAtributo tipo, a.esObligatorio obligatorio, "
                + "(select x.equipoAtributo from equ_equipoAtributo x where x.id_equipo = e.id and x.id_atributo = a.id and x.active = 1 order by x.id desc limit 1) valorActual "
                + "from equ_equipo e join cat_catalogo_atributo ca on ca.id_catalogo = e.id_catalogo_equipo and ca.active = 1 "
                + "join cat_atributo a on a.id = ca.id_atributo and a.active = 1 and a.esVariable = 0 where e.id = @p0 order by ca.orden, a.id", p_int_idEquipo));
        }
    }
}
