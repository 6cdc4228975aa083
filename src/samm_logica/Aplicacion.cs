using System.Collections.Generic;
using System.Linq;
using capadatos.samm_datos;

namespace samm_logica
{
    public static partial class Aplicacion
    {
        /// <summary>
        /// The column list of a table, for a select: its own columns, plus the joined columns of its view
        /// (view_tabla) when p_bol_foraneas and the view exists; p_bol_corchetes puts each name in brackets.
        /// </summary>
        public static string f_str_todasColumnas(string p_str_tabla, bool p_bol_foraneas, bool p_bol_corchetes)
        {
            List<string> columnas = tablas.f_lst_columnas(p_str_tabla);
            if (p_bol_foraneas)
                columnas = columnas.Union(tablas.f_lst_columnas("view_" + p_str_tabla)).ToList();
            return string.Join(", ", columnas.Select(c => p_bol_corchetes ? "[" + c + "]" : c));
        }
    }
}
