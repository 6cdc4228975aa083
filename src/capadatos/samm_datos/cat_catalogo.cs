/*
 * Maps a cat_catalogo row onto typed properties: name, code, description, subtype, family, unit
 * and value, each read and written by column name through the registro base. A static query passes
 * where, order and columns to tablas.f_dtt_consultar for cat_catalogo.
 */
using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>A catalogue item; the kinds (cat_catalogo_repuesto, ...) are rows of this table read through their views.</summary>
    public class cat_catalogo : registro
    {
        public cat_catalogo(int idUsuario) : base("cat_catalogo", idUsuario) { }
        public cat_catalogo(int id, int idUsuario) : base("cat_catalogo", id, idUsuario) { }

        public string a_str_catalogo { get { return f_str_valor("catalogo"); } set { s_asignar("catalogo", value); } }
        public string a_str_catalogo_codigo { get { return f_str_valor("catalogo_codigo"); } set { s_asignar("catalogo_codigo", value); } }
        public string a_str_descripcion { get { return f_str_valor("descripcion"); } set { s_asignar("descripcion", value); } }
        public int a_int_id_subTipoCatalogo { get { return f_int_valor("id_subTipoCatalogo"); } set { s_asignar("id_subTipoCatalogo", value); } }
        public int a_int_id_familia { get { return f_int_valor("id_familia"); } set { s_asignar("id_familia", value); } }
        public int a_int_id_unidad { get { return f_int_valor("id_unidad"); } set { s_asignar("id_unidad", value); } }
        /// <summary>
        /// The value is held as decimal, so amounts keep exact decimal digits rather than binary
        /// floating point.
        /// </summary>
        public decimal a_dec_valor { get { return f_dec_valor("valor"); } set { s_asignar("valor", value); } }

        public static DataTable f_dttcat_catalogos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cat_catalogo", where, orden, columnas);
        }
    }
}
