namespace Controllers.Documentos
{
    public interface IDocumentos
    {
        string f_str_crearSolicitud(string p_str_request);
        string f_str_crearOT(string p_str_request);
    }
}
