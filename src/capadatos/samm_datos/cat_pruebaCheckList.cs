using System;
using System.Data;

namespace capadatos.samm_datos
{
    public class cat_pruebaCheckList : registro
    {
        public cat_pruebaCheckList(int idUsuario) : base("cat_pruebaCheckList", idUsuario) { }
        public cat_pruebaCheckList(int id, int idUsuario) : base("cat_pruebaCheckList", id, idUsuario) { }
        public string a_str_pruebaCheckList { get { return f_str_valor("pruebaCheckList"); } set { s_asignar("pruebaCheckList", value); } }

        public static DataTable f_dttcat_pruebaCheckListes(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_pruebaCheckList", where, orden, columnas);
        }
    }
}
