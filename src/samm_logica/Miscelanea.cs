using System.Data;
using System.Linq;

namespace samm_logica
{
    public static partial class Miscelanea
    {
        /// <summary>The values of one column joined by the separator ("1,2,3").</summary>
        public static string f_str_campoToComas(DataTable p_dtt_datos, string p_str_columna, string p_str_separador)
        {
            return string.Join(p_str_separador, p_dtt_datos.Rows.Cast<DataRow>().Select(r => r[p_str_columna].ToString()));
        }
    }
}
