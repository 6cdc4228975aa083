/*
 * Declares listing branches, and adding or updating one from a request string.
 */
namespace Controllers.Maestros
{
    public interface Isucursal
    {
        string f_str_obtenerSucursales();
        string f_str_agregarSucursal(string p_str_request);
        string f_str_actualizarSucursal(string p_str_request);
    }
}
