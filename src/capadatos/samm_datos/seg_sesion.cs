/*
 * Binds registro to seg_sesion, a row that is new or loaded by id with its sesion text, plus a
 * static query of the table.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class seg_sesion : registro
    {
        public seg_sesion(int idUsuario) : base("seg_sesion", idUsuario) { }
        public seg_sesion(int id, int idUsuario) : base("seg_sesion", id, idUsuario) { }

        public string a_str_sesion { get { return f_str_valor("sesion"); } set { s_asignar("sesion", value); } }

        public static DataTable f_dttseg_sesiones(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("seg_sesion", where, orden, columnas);
        }
    }
}
