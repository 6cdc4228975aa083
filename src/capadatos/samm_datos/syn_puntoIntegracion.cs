using System;
using System.Data;

namespace capadatos.samm_datos
{
    public class syn_puntoIntegracion : registro
    {
        public syn_puntoIntegracion(int id) : base("syn_puntoIntegracion", id, 0) { }
        public string a_str_puntoIntegracion { get { return f_str_valor("puntoIntegracion"); } set { s_asignar("puntoIntegracion", value); } }

        public static DataTable f_dttsyn_puntoIntegracions(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("syn_puntoIntegracion", where, orden, columnas);
        }
    }
}
