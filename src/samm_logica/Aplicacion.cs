using System.Data;
using capadatos.samm_datos;

namespace samm_logica
{
    /// <summary>The business layer's access to application values and to rows of any table.</summary>
    public static class Aplicacion
    {
        /// <summary>The given columns of the rows of a table (through its view view_tabla where it exists) that meet the where text.</summary>
        public static DataTable f_dtt_datosXtabla(string p_str_tabla, string p_str_where, string p_str_columnas, string p_str_eid)
        {
            DataTable dtt = tablas.f_dtt_consultar(p_str_tabla, p_str_where, "", p_str_columnas);
            // the callers fill the rows' cells afterwards: the lengths and flags read with the schema don't bind them
            foreach (DataColumn columna in dtt.Columns)
            {
                columna.ReadOnly = false;
                columna.AllowDBNull = true;
                if (columna.DataType == typeof(string))
                    columna.MaxLength = -1;
            }
            return dtt;
        }

        public static string f_str_textoRecurso(string p_str_archivo, string p_str_key)
        {
            return samcore.Aplicacion.f_str_textoRecurso(p_str_archivo, p_str_key);
        }

        public static string f_str_parametroGeneral(string p_str_nombre, string p_str_modulo, string p_str_eid)
        {
            return samcore.Aplicacion.f_str_parametroGeneral(p_str_nombre, p_str_modulo, p_str_eid);
        }
    }
}
