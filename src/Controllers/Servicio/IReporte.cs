/*
 * Declares service-report operations: updating a service file, optionally as an autosave, creating
 * a report, receiving client services, a report's detail, autosaving data and attachments, an OT's
 * autosaves, and receiving signatures.
 */
namespace Controllers.Servicio
{
    public interface IReporte
    {
        string f_str_actualizarArchivoServicio(string p_str_request, bool p_bol_esAutoguardado = false);
        string f_str_crearReporte(string p_str_request);
        string f_str_recibirServiciosCliente();
        string f_str_detalleServicio(int p_int_id_reporte);
        string f_str_autoguardar(string p_str_request);
        string f_str_autoguardarAdjuntos(string p_str_request);
        string f_str_obtenerAutoguardadosXOT(int p_int_idOT);
        string f_str_recibirFirmaServicios(string p_str_request);
    }
}
