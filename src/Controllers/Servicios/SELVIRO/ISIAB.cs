namespace Controllers.Servicios.SELVIRO
{
    /// <summary>Services that SELVIRO calls to load its causes and services.</summary>
    public interface ISIAB
    {
        string f_str_crearCausas(string p_str_request);
        string f_str_crearServicios(string p_str_request);
    }
}
