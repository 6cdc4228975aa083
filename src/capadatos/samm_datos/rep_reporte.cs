/*
 * Binds registro to rep_reporte with its name, code and consulta text; the only constructor loads
 * by id with user 0, so inserts and updates stamp 0 where the table has those columns. The static
 * method queries the table.
 */
using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>A report; those marked esIndicador run their consulta as an indicator.</summary>
    public class rep_reporte : registro
    {
        public rep_reporte(int id) : base("rep_reporte", id, 0) { }

        public string a_str_reporte { get { return f_str_valor("reporte"); } set { s_asignar("reporte", value); } }
        public string a_str_reporte_codigo { get { return f_str_valor("reporte_codigo"); } set { s_asignar("reporte_codigo", value); } }
        public string a_str_consulta { get { return f_str_valor("consulta"); } set { s_asignar("consulta", value); } }

        public static DataTable f_dttrep_reportes(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("rep_reporte", where, orden, columnas);
        }
    }
}
