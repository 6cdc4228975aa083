/*
 * Binds registro to gen_moneda, exposing trm as a decimal and fechaModificacion as a DateTime,
 * which read 0 and DateTime.MinValue when absent or null; the static method queries the table
 * through tablas.f_dtt_consultar.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class gen_moneda : registro
    {
        public gen_moneda(int idUsuario) : base("gen_moneda", idUsuario) { }
        public gen_moneda(int id, int idUsuario) : base("gen_moneda", id, idUsuario) { }

        public decimal a_dec_trm { get { return f_dec_valor("trm"); } set { s_asignar("trm", value); } }
        public System.DateTime a_dat_fechaModificacion { get { return f_dat_valor("fechaModificacion"); } set { s_asignar("fechaModificacion", value); } }

        public static DataTable f_dttgen_monedas(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("gen_moneda", where, orden, columnas);
        }
    }
}
