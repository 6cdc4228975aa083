using System.Data;
using System.Linq;

namespace samcore
{
    public partial class Miscelanea
    {
        /// <summary>The values of one column of a table joined with the separator ("" when there are no rows).</summary>
        public static string f_str_campoToComas(DataTable p_dtt_tabla, string p_str_campo, string p_str_separador)
        {
            return string.Join(p_str_separador, p_dtt_tabla.Rows.Cast<DataRow>().Select(r => r[p_str_campo].ToString()));
        }
    }
}
