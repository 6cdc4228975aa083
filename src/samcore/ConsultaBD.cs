using System.Data;

namespace samcore
{
    /// <summary>Reads rows of a table through its view (view_tabla) where the view exists; a dotted name (cat_catalogo.actividad) is the table cat_catalogo_actividad.</summary>
    public class ConsultaBD
    {
        public DataTable f_dtt_datosXtabla(string set_tabla, string p_str_condicion, string p_str_campos, string p_str_eid, string p_str_orden = "")
        {
            return capadatos.samm_datos.tablas.f_dtt_consultar(set_tabla.Replace('.', '_'), p_str_condicion, p_str_orden, p_str_campos);
        }
    }
}
