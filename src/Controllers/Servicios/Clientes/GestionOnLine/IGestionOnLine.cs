/*
 * Declares looking up all offices of a nit, or one office of a nit by its code.
 */
namespace Controllers.Servicios.Clientes.GestionOnLine
{
    public interface IGestionOnLine
    {
        string f_str_consultarOficinas(string nit);
        string f_str_consultarOficina(string nit_tercero, string cod_oficina);
    }
}
