// Stand-in for the maker's licence activation server, which is not here: it always refuses, so nothing passes
// the licence check.
namespace ServidorLicencias
{
    public class ServidorLicencia
    {
        public string f_str_activar(string p_str_serialAnterior, string p_str_serial, string p_str_swl)
        {
            return "El servidor de licencias rechazó la activación del serial " + p_str_serial;
        }
    }
}
