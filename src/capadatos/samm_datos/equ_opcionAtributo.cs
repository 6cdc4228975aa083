/*
 * Maps one option of an attribute and lists options. f_dtt_atributosSubtipoDoc selects options by
 * opcionAtributo_codigo, a column this class has no property for.
 */
using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>An option of a value-list attribute.</summary>
    public class equ_opcionAtributo : registro
    {
        public equ_opcionAtributo(int idUsuario) : base("equ_opcionAtributo", idUsuario) { }
        public equ_opcionAtributo(int id, int idUsuario) : base("equ_opcionAtributo", id, idUsuario) { }

        /// <summary>
        /// This is the attribute the option belongs to; cat_atributo_opcionAtributo separately ties
        /// an option to the attributes it brings into work orders.
        /// </summary>
        public int a_int_id_atributo { get { return f_int_valor("id_atributo"); } set { s_asignar("id_atributo", value); } }
        public string a_str_opcionAtributo { get { return f_str_valor("opcionAtributo"); } set { s_asignar("opcionAtributo", value); } }

        public static DataTable f_dttequ_opcionAtributos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("equ_opcionAtributo", where, orden, columnas);
        }
    }
}
