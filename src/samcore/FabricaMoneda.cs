using System;
using System.Data;
using System.Globalization;
using capadatos.samm_datos;

namespace samcore
{
    /// <summary>The currencies, for the caller (idUsuario, eid) they are made for.</summary>
    public static class FabricaMoneda
    {
        public static Moneda obtenerMoneda(int idUsuario, string eid) { return new Moneda(idUsuario, eid); }
    }

    public class Moneda
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;

        public Moneda(int p_int_idUsuario, string p_str_eid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
        }

        /// <summary>
        /// Stores the day's exchange rate on the currency the general setting superfinancieraTrm names, dated now.
        /// "" when done, else the error.
        /// </summary>
        public string f_str_cambioTrm(string p_str_trm)
        {
            try
            {
                DataTable config = tablas.f_dtt_ejecutarParametros("select valor from gen_config where config = 'superfinancieraTrm' and modulo = 'general' and active = 1");
                if (config.Rows.Count == 0)
                    return "No está configurada la moneda de la TRM (superfinancieraTrm)";
                var moneda = new gen_moneda(Convert.ToInt32(config.Rows[0]["valor"]), m_int_idUsuario)
                {
                    a_dec_trm = decimal.Parse(p_str_trm, NumberStyles.Number, CultureInfo.InvariantCulture),
                    a_dat_fechaModificacion = DateTime.Now
                };
                return moneda.f_strActualizar();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
