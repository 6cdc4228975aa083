/*
 * Declares one operation that creates an attribute from a request string.
 */
namespace Controllers.Maestros
{
    public interface IAtributo
    {
        string f_str_crearAtributo(string p_str_request);
    }
}
