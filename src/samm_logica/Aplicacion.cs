using capadatos.samm_datos;
using System.Data;

namespace samm_logica
{
    public static class Aplicacion
    {
        /// <summary>The value of a general parameter of a module ("" when it is not set).</summary>
        public static string f_str_parametroGeneral(string p_str_nombre, string p_str_modulo, string p_str_eid)
        {
            DataTable valor = tablas.f_dtt_ejecutarParametros("select valor from gen_parametroGeneral where parametroGeneral = @p0 and modulo = @p1", p_str_nombre, p_str_modulo);
            return valor.Rows.Count == 0 ? "" : valor.Rows[0][0].ToString();
        }

        /// <summary>
        /// The column list of a table, for a select: its own columns, plus the joined columns of its view (view_tabla)
        /// when p_bol_foraneas or when the table is only a view (cat_catalogo_actividad); p_bol_corchetes puts each name in brackets.
        /// </summary>
        public static string f_str_todasColumnas(string p_str_tabla, bool p_bol_foraneas, bool p_bol_corchetes)
        {
            System.Collections.Generic.List<string> columnas = tablas.f_lst_columnas(p_str_tabla);
            if (columnas.Count == 0 || p_bol_foraneas)
                columnas = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Union(columnas, tablas.f_lst_columnas("view_" + p_str_tabla)));
            return string.Join(", ", System.Linq.Enumerable.Select(columnas, c => p_bol_corchetes ? "[" + c + "]" : c));
        }
    }
}
