/*
 * Maps a cat_atributo row onto typed properties. Each getter reads, and each setter assigns, the
 * column of the same name through the registro base, so property strings must match column names
 * exactly. It covers name and code, two type ids, section, whether the attribute is variable or
 * required, a numeric minimum and maximum, and a unit. A static query reads the table.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class cat_atributo : registro
    {
        public cat_atributo(int idUsuario) : base("cat_atributo", idUsuario) { }
        public cat_atributo(int id, int idUsuario) : base("cat_atributo", id, idUsuario) { }

        public string a_str_atributo { get { return f_str_valor("atributo"); } set { s_asignar("atributo", value); } }
        public string a_str_atributo_codigo { get { return f_str_valor("atributo_codigo"); } set { s_asignar("atributo_codigo", value); } }
        /// <summary>
        /// tipo and id_tipoAtributo are separate columns, each read and written on its own.
        /// </summary>
        public int a_int_tipo { get { return f_int_valor("tipo"); } set { s_asignar("tipo", value); } }
        public int a_int_id_tipoAtributo { get { return f_int_valor("id_tipoAtributo"); } set { s_asignar("id_tipoAtributo", value); } }

        /// <summary>The attribute's data types, by their id in cat_tipoAtributo.</summary>
        public enum e_str_tipoAtributoDato { Texto = 1, Firma = 2, Lista = 3, ListarCatalogo = 4, ListaReferencia = 5, ListarCatalogoDependiente = 6 }
        public int a_int_id_seccionAtributo { get { return f_int_valor("id_seccionAtributo"); } set { s_asignar("id_seccionAtributo", value); } }
        public bool a_bol_esVariable { get { return f_bol_valor("esVariable"); } set { s_asignar("esVariable", value); } }
        public bool a_bol_esObligatorio { get { return f_bol_valor("esObligatorio"); } set { s_asignar("esObligatorio", value); } }
        public double a_dbl_valorMinimo { get { return f_dbl_valor("valorMinimo"); } set { s_asignar("valorMinimo", value); } }
        /// <summary>
        /// The column is spelled ValorMaximo with a capital V, unlike valorMinimo, and the string
        /// must keep that spelling to reach it.
        /// </summary>
        public double a_dbl_ValorMaximo { get { return f_dbl_valor("ValorMaximo"); } set { s_asignar("ValorMaximo", value); } }
        public int a_int_id_unidad { get { return f_int_valor("id_unidad"); } set { s_asignar("id_unidad", value); } }

        /// <summary>
        /// Passes only where, order and columns on, with the table name fixed to cat_atributo.
        /// </summary>
        public static DataTable f_dttcat_atributos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_atributo", where, orden, columnas);
        }
    }
}
