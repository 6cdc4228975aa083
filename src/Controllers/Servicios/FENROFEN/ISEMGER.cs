/*
 * Contract for the monthly maintenance OT generation that the FENROFEN controller calls.
 */
namespace Controllers.Servicios.FENROFEN
{
    public interface ISEMGER
    {
        /// <summary>
        /// Metodo que genera una OT de mantenimiento para cada contrato que este activo este mes
        /// </summary>
        /// <returns>estado/mensaje</returns>
        
        string f_str_generarOTsMensuales();
    }
}
