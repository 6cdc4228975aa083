/*
 * Sends HTML mail through SmtpClient, using either the plain SMTP settings or the Google Workspace
 * ones. Both public methods read their settings and call f_enviar. f_enviar builds the message,
 * decodes the attachments, connects and sends, answering respuesta.ok or respuesta.error.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Mail;
using samcore.Modelos;

namespace samcore.Notificacion
{
    public interface INotificacion
    {
        respuesta f_enviarCorreo(CorreoModel p_obj_correo);
        respuesta f_enviarCorreoGSuite(CorreoModel p_obj_correo);
    }

    public static class FabricaNotificacion
    {
        public static INotificacion obtenerDatosNotificacion(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            // The arguments are not passed on, and every call gets a new Notificacion.
            return new Notificacion();
        }
    }

    /// <summary>
    /// Mail over SMTP. The plain send uses appSettings smtpServidor, smtpPuerto and smtpRemitente; the Google Workspace
    /// send uses gsuiteServidor, gsuitePuerto, gsuiteCorreo (sender and login), gsuiteClave (login when not empty)
    /// and gsuiteSsl. Attachments arrive in base64. A refused send answers respuesta.error.
    /// </summary>
    public class Notificacion : INotificacion
    {
        public respuesta f_enviarCorreo(CorreoModel p_obj_correo)
        {
            // The plain send has no credentials and no SSL.
            return f_enviar(p_obj_correo, "smtpServidor", "smtpPuerto", ConfigurationManager.AppSettings["smtpRemitente"], null, false);
        }

        public respuesta f_enviarCorreoGSuite(CorreoModel p_obj_correo)
        {
            string str_correo = ConfigurationManager.AppSettings["gsuiteCorreo"];
            string str_clave = ConfigurationManager.AppSettings["gsuiteClave"];
            // An empty or missing gsuiteClave sends without login. SSL is on only when gsuiteSsl
            // is exactly "1".
            return f_enviar(p_obj_correo, "gsuiteServidor", "gsuitePuerto", str_correo,
                string.IsNullOrEmpty(str_clave) ? null : new NetworkCredential(str_correo, str_clave),
                ConfigurationManager.AppSettings["gsuiteSsl"] == "1");
        }

        private respuesta f_enviar(CorreoModel p_obj_correo, string p_str_servidor, string p_str_puerto, string p_str_remitente, NetworkCredential p_obj_credencial, bool p_bol_ssl)
        {
            // Disposing the message also disposes its attachments and their memory streams.
            using (var correo = new MailMessage())
            {
                correo.From = new MailAddress(p_str_remitente);
                correo.Subject = p_obj_correo.m_str_asunto;
                correo.Body = p_obj_correo.m_str_cuerpo;
                correo.IsBodyHtml = true;
                // Recipients and attachments must be non-null lists, while bcc may be null.
                p_obj_correo.m_str_receptores.ForEach(x => correo.To.Add(x));
                p_obj_correo.m_str_bcc?.ForEach(x => correo.Bcc.Add(x));
                if (!string.IsNullOrEmpty(p_obj_correo.m_str_responderA))
                    correo.ReplyToList.Add(p_obj_correo.m_str_responderA);
                // Each attachment is decoded fully into memory. Bad Base64 throws FormatException
                // out of this method.
                foreach (ArchivoCorreoModel archivo in p_obj_correo.m_str_archivos)
                    correo.Attachments.Add(new Attachment(new MemoryStream(Convert.FromBase64String(archivo.m_str_base64)), archivo.m_str_nombre));

                // The port setting is parsed with int.Parse, so a missing or non-numeric value
                // throws before any send.
                using (var cliente = new SmtpClient(ConfigurationManager.AppSettings[p_str_servidor], int.Parse(ConfigurationManager.AppSettings[p_str_puerto])))
                {
                    cliente.EnableSsl = p_bol_ssl;
                    if (p_obj_credencial != null)
                        cliente.Credentials = p_obj_credencial;
                    try
                    {
                        cliente.Send(correo);
                    }
                    catch (SmtpException)
                    {
                        // Only SmtpException becomes respuesta.error. Other failures, such as a
                        // malformed address, reach the caller as exceptions.
                        return respuesta.error;
                    }
                }
            }
            return respuesta.ok;
        }
    }
}
