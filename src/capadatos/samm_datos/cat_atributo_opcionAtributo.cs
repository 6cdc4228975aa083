/*
 * Maps a cat_atributo_opcionAtributo row that pairs an attribute id with an option id, read and
 * written by column name through the registro base. A static query passes where, order and columns
 * to tablas.f_dtt_consultar for that table.
 */
using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>An attribute that an option of a value list makes show.</summary>
    public class cat_atributo_opcionAtributo : registro
    {
        public cat_atributo_opcionAtributo(int idUsuario) : base("cat_atributo_opcionAtributo", idUsuario) { }
        public cat_atributo_opcionAtributo(int id, int idUsuario) : base("cat_atributo_opcionAtributo", id, idUsuario) { }

        public int a_int_id_atributo { get { return f_int_valor("id_atributo"); } set { s_asignar("id_atributo", value); } }
        public int a_int_id_opcionAtributo { get { return f_int_valor("id_opcionAtributo"); } set { s_asignar("id_opcionAtributo", value); } }

        public static DataTable f_dttcat_atributo_opcionAtributos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_atributo_opcionAtributo", where, orden, columnas);
        }
    }
}
