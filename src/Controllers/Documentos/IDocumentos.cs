/*
 * Declares document operations, each returning a string. Creating solicitudes, entries, exits,
 * expenses, OTs, quotes and rentals, and sending or confirming documents, all take a request
 * string. Lookups cover fields and evaluations by subtype, the services tray, an OT's service
 * list, a quote, and an OT's parts.
 */
namespace Controllers.Documentos
{
    public interface IDocumentos
    {
        string f_str_crearSolicitud(string p_str_request);
        string f_str_crearEntrada(string p_str_request);
        string f_str_crearSalida(string p_str_request);
        string f_str_crearGasto(string p_str_request);
        string f_str_crearOT(string p_str_request);
        string f_str_crearCOT(string p_str_request);
        string f_str_crearAlquiler(string p_str_request);
        string f_str_enviarDocumentos(string p_str_request);
        string f_str_confirmarDocumentos(string p_str_request);
        string f_str_consultarCampos(string p_str_subtipo);
        string f_str_consultarEvaluaciones(string p_str_subtipo);
        string f_str_bandejaServicios();
        string f_str_listaServicio(int p_int_idOT);
        string f_str_obtenerCotizacion(int p_int_idCot);
        string f_str_listarRepuestos(int idOt);
    }
}
