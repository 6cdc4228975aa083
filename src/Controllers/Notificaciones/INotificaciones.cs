/*
 * Declares two ways of sending an email request, each returning its result as a string.
 */
namespace Controllers.Notificaciones
{
    public interface INotificaciones
    {
        string f_str_enviarCorreo(BRIVINEX.Models.Request.EnviarCorreoRequest request);
        string f_str_enviarCorreoGSuite(BRIVINEX.Models.Request.EnviarCorreoRequest request);
    }
}
