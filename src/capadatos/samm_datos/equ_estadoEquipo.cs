/*
 * Maps an equipment state with its activo flag and lists states; equ_equipo and equ_trazabilidad
 * refer to these rows through id_estadoEquipo.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class equ_estadoEquipo : registro
    {
        public equ_estadoEquipo(int idUsuario) : base("equ_estadoEquipo", idUsuario) { }
        public equ_estadoEquipo(int id, int idUsuario) : base("equ_estadoEquipo", id, idUsuario) { }

        public bool a_bol_activo { get { return f_bol_valor("activo"); } set { s_asignar("activo", value); } }

        public static DataTable f_dttequ_estadoEquipos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("equ_estadoEquipo", where, orden, columnas);
        }
    }
}
