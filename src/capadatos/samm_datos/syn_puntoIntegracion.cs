/*
 * Binds registro to syn_puntoIntegracion, always loaded by id (with user 0 when none is given),
 * exposing its name and code, plus a static query of the table.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class syn_puntoIntegracion : registro
    {
        public syn_puntoIntegracion(int id, int idUsuario) : base("syn_puntoIntegracion", id, idUsuario) { }
        public syn_puntoIntegracion(int id) : base("syn_puntoIntegracion", id, 0) { }

        public string a_str_puntoIntegracion { get { return f_str_valor("puntoIntegracion"); } set { s_asignar("puntoIntegracion", value); } }
        public string a_str_puntoIntegracion_codigo { get { return f_str_valor("puntoIntegracion_codigo"); } set { s_asignar("puntoIntegracion_codigo", value); } }

        public static DataTable f_dttsyn_puntoIntegraciones(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("syn_puntoIntegracion", where, orden, columnas);
        }
    }
}
