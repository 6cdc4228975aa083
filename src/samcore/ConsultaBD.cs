using System.Data;

namespace samcore
{
    /// <summary>Reads rows of a table through its view (view_tabla) where the view exists; a dotted name that is no table (cat_catalogo.actividad) is read as cat_catalogo_actividad.</summary>
    public class ConsultaBD
    {
        public DataTable f_dtt_datosXtabla(string set_tabla, string p_str_condicion, string p_str_campos, string p_str_eid, string p_str_orden = "")
        {
            string tabla = capadatos.samm_datos.tablas.f_lst_columnas(set_tabla).Count > 0 ? set_tabla : set_tabla.Replace('.', '_');
            return capadatos.samm_datos.tablas.f_dtt_consultar(tabla, p_str_condicion, p_str_orden, p_str_campos);
        }

        /// <summary>The id of the first row where {campo} = valor (campo may carry more conditions before the column); 0 when there is none.</summary>
        public int f_int_buscarValor(string p_str_campo, string p_str_valor, string p_str_tabla)
        {
            return f_int_buscarValor(p_str_campo, p_str_valor, p_str_tabla, false);
        }

        /// <summary>The lookup without the company code.</summary>
        public DataTable f_dtt_datosXtabla(string set_tabla, string p_str_condicion, string p_str_campos)
        {
            return f_dtt_datosXtabla(set_tabla, p_str_condicion, p_str_campos, "");
        }

        /// <summary>f_int_buscarValor; with p_bol_unico, -1 when more than one row matches.</summary>
        public int f_int_buscarValor(string p_str_campo, string p_str_valor, string p_str_tabla, bool p_bol_unico)
        {
            DataTable dtt = capadatos.samm_datos.tablas.f_dtt_ejecutarParametros(
                "select id from " + p_str_tabla + " where " + p_str_campo + " = @p0 order by id", p_str_valor);
            if (p_bol_unico && dtt.Rows.Count > 1)
                return -1;
            return dtt.Rows.Count == 0 ? 0 : System.Convert.ToInt32(dtt.Rows[0]["id"]);
        }
    }
}
