using System;
using capadatos.samm_datos;

namespace samcore
{
    /// <summary>Currencies and their exchange rate.</summary>
    public interface IMoneda
    {
        string f_str_cambioTrm(string p_str_trm);
    }

    public static class FabricaMoneda
    {
        public static IMoneda obtenerMoneda(int p_int_idUsuario, string p_str_eid)
        {
            return new Moneda(p_int_idUsuario, p_str_eid);
        }
    }

    public class Moneda : IMoneda
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;

        public Moneda(int p_int_idUsuario, string p_str_eid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
        }

        /// <summary>Stores today's exchange rate in the currency that gen_config superfinancieraTrm names; "" when it worked.</summary>
        public string f_str_cambioTrm(string p_str_trm)
        {
            try
            {
                int id = Convert.ToInt32(Aplicacion.f_str_parametroGeneral("superfinancieraTrm", "general", m_str_eid));
                tablas.f_lng_ejecutarNoConsulta("update gen_moneda set valor = @p0, fechaModificacion = now(), id_usuario_modifico = @p1 where id = @p2",
                    Convert.ToDecimal(p_str_trm, System.Globalization.CultureInfo.CurrentCulture), m_int_idUsuario, id);
                return "";
            }
            catch (Exception ex)
            {
                return "error|" + ex.Message;
            }
        }
    }
}
