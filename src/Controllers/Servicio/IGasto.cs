/*
 * Declares reading the expense catalogue as a string.
 */
namespace Controllers.Servicio
{
    public interface IGasto
    {
        string f_str_obtenerCatalogoGasto();
    }
}
