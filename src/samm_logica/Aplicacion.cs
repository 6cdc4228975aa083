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
    }
}
