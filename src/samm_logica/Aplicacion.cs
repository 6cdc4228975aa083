using capadatos.samm_datos;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace samm_logica
{
    /// <summary>The business layer's access to application values and to rows of any table.</summary>
    public static class Aplicacion
    {
        /// <summary>The value of a general parameter of a module ("" when it is not set).</summary>
        public static string f_str_parametroGeneral(string p_str_nombre, string p_str_modulo, string p_str_eid)
        {
            return samcore.Aplicacion.f_str_parametroGeneral(p_str_nombre, p_str_modulo, p_str_eid);
        }

        /// <summary>The given columns of the rows of a table (through its view view_tabla where it exists) that meet the where text.</summary>
        public static DataTable f_dtt_datosXtabla(string p_str_tabla, string p_str_where, string p_str_columnas, string p_str_eid)
        {
            return new samcore.ConsultaBD().f_dtt_datosXtabla(p_str_tabla, p_str_where, p_str_columnas, p_str_eid);
        }

        public static string f_str_textoRecurso(string p_str_archivo, string p_str_key)
        {
            return samcore.Aplicacion.f_str_textoRecurso(p_str_archivo, p_str_key);
        }

        /// <summary>
        /// The column list of a table, for a select: its own columns, plus the joined columns of its view (view_tabla)
        /// when p_bol_foraneas or when the table is only a view (cat_catalogo_actividad); p_bol_corchetes puts each name in brackets.
        /// </summary>
        public static string f_str_todasColumnas(string p_str_tabla, bool p_bol_foraneas, bool p_bol_corchetes)
        {
            List<string> columnas = tablas.f_lst_columnas(p_str_tabla);
            if (columnas.Count == 0 || p_bol_foraneas)
                columnas = columnas.Union(tablas.f_lst_columnas("view_" + p_str_tabla)).ToList();
            return string.Join(", ", columnas.Select(c => p_bol_corchetes ? "[" + c + "]" : c));
        }
    }
}
