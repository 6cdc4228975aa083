/*
 * Reads the attribute options that depend on a given option code, keeping active rows for one
 * equipment plus the shared rows stored with id_equipo 0.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class equ_opcionAtributoDependiente : registro
    {
        public equ_opcionAtributoDependiente(int idUsuario) : base("equ_opcionAtributoDependiente", idUsuario) { }
        public equ_opcionAtributoDependiente(int id, int idUsuario) : base("equ_opcionAtributoDependiente", id, idUsuario) { }

        /// <summary>The options that depend on the option of that code, for that equipment (id_equipo) or for all (0).</summary>
        public static DataTable f_dtt_opcionesAtributoDepentientes(int idEquipo, string codOpcionAtributo)
        {
            // Values bind by position, so idEquipo is @p0 and the code is @p1 even though @p1
            // appears first in the text.
            return tablas.f_dtt_ejecutarParametros(
                "select id, opcionAtributo_codigo, opcionAtributoDependiente_codigo, opcionAtributoDependiente from equ_opcionAtributoDependiente "
                + "where active = 1 and opcionAtributo_codigo = @p1 and id_equipo in (0, @p0) order by opcionAtributoDependiente",
                idEquipo, codOpcionAtributo);
        }
    }
}
