/*
 * Maps one configuration row with its valor text, and lists configuration rows through
 * tablas.f_dtt_consultar.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class gen_config : registro
    {
        public gen_config(int idUsuario) : base("gen_config", idUsuario) { }
        public gen_config(int id, int idUsuario) : base("gen_config", id, idUsuario) { }

        /// <summary>
        /// The value is always handled as a string, so callers convert it to whatever type they
        /// need.
        /// </summary>
        public string a_str_valor { get { return f_str_valor("valor"); } set { s_asignar("valor", value); } }

        public static DataTable f_dttgen_configes(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("gen_config", where, orden, columnas);
        }
    }
}
