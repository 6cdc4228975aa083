/*
 * Declares adding and updating terceros and price lists, each from a request string and each
 * returning a string.
 */
namespace Controllers.Maestros
{
    public interface Iter
    {
        string f_str_agregarTerceros(string p_str_request);
        string f_str_actualizarTerceros(string p_str_request);
        string f_str_agregarListaPrecio(string p_str_request);
        string f_str_actualizarListaPrecio(string p_str_request);
    }
}
