/*
 * Declares one operation that validates a version given as a string.
 */
namespace Controllers.Actualizaciones
{
    public interface IActualizacion
    {
        string f_str_validarVersion(string p_str_licencia_version);
    }
}
