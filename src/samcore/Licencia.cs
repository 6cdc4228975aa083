/*
 * Activates a licence by handing the previous serial, the new serial and the swl text to a
 * ServidorLicencias.ServidorLicencia client, returning its answer unchanged.
 */
namespace samcore
{
    public interface ILicencia
    {
        string f_str_activarLicencia(string p_str_serialAnterior, string p_str_serial, string p_str_swl);
    }

    public static class FabricaLicencia
    {
        public static ILicencia f_obj_obtenerLicencia()
        {
            return new Licencia();
        }
    }

    /// <summary>Activation asks the licence server; "" means activated, any other text is its refusal.</summary>
    public class Licencia : ILicencia
    {
        public string f_str_activarLicencia(string p_str_serialAnterior, string p_str_serial, string p_str_swl)
        {
            // A new client is built on every call, so nothing is kept between activations.
            return new ServidorLicencias.ServidorLicencia().f_str_activar(p_str_serialAnterior, p_str_serial, p_str_swl);
        }
    }
}
