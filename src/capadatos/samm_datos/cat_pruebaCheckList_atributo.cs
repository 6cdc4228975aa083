/*
 * Maps a cat_pruebaCheckList_atributo row that links a checklist test id to an attribute id. A
 * static query passes where, order and columns to tablas.f_dtt_consultar.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class cat_pruebaCheckList_atributo : registro
    {
        public cat_pruebaCheckList_atributo(int idUsuario) : base("cat_pruebaCheckList_atributo", idUsuario) { }
        public cat_pruebaCheckList_atributo(int id, int idUsuario) : base("cat_pruebaCheckList_atributo", id, idUsuario) { }

        public int a_int_id_pruebaCheckList { get { return f_int_valor("id_pruebaCheckList"); } set { s_asignar("id_pruebaCheckList", value); } }
        public int a_int_id_atributo { get { return f_int_valor("id_atributo"); } set { s_asignar("id_atributo", value); } }

        public static DataTable f_dttcat_pruebaCheckList_atributos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_pruebaCheckList_atributo", where, orden, columnas);
        }
    }
}
