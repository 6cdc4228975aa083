using System.Data;

namespace samm_logica
{
    public static partial class Miscelanea
    {
        /// <summary>The values of one column of a table joined with the separator ("" when there are no rows).</summary>
        public static string f_str_campoToComas(DataTable p_dtt_tabla, string p_str_campo, string p_str_separador)
        {
            return samcore.Miscelanea.f_str_campoToComas(p_dtt_tabla, p_str_campo, p_str_separador);
        }
    }
}
