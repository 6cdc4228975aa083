/*
 * Contract for creating solicitudes from JSON call records sent to the PRITALIO controller.
 */
namespace Controllers.Servicios.PRITALIO
{
    public interface IPRITALIO
    {
        /// <summary>
        /// Este metodo es donde se crea la solicitud apartir del json recibido.
        /// </summary>
        string f_str_crearSolicitudLlamada(string p_str_request);
    }
}
