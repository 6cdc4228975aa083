namespace Controllers.Inventario
{
    /// <summary>The catalogue jobs: each takes the request body and answers a JSON array of replies, one per item.</summary>
    public interface ICatalogo
    {
        string f_str_crearRepuestos(string p_str_request);
        string f_str_actualizarRepuestos(string p_str_request);
        string f_str_crearEquipos(string p_str_request);
        string f_str_actualizarEquipos(string p_str_request);
        string f_str_crearActividades(string p_str_request);
        string f_str_actualizarActividades(string p_str_request);
        string f_str_crearTemparios(string p_str_request);
        string f_str_actualizarTemparios(string p_str_request);
        string f_str_crearProductos(string p_str_request);
        string f_str_actualizarProductos(string p_str_request);
        string f_str_crearOtros(string p_str_request);
        string f_str_actualizarOtros(string p_str_request);
        string f_str_agregarInventario(string p_str_request);
    }
}
