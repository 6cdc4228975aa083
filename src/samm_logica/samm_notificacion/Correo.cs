using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using capadatos.samm_datos;

namespace samm_logica.samm_notificacion
{
    /// <summary>Mail of the documents, over SMTP to appSettings smtpServidor:smtpPuerto from smtpRemitente.</summary>
    public class Correo
    {
        private readonly string m_str_urlSitio;
        private readonly string m_str_eid;

        public Correo(string p_str_urlSitioSammWeb, string p_str_eid)
        {
            m_str_urlSitio = p_str_urlSitioSammWeb;
            m_str_eid = p_str_eid;
        }

        /// <summary>
        /// Sends the technical report of the document, with the files given that exist, to the recipients (destinatarios, comma
        /// separated) of its subtype's report-mail rule in gen_envioCorreo. "" when it was sent, else the reason.
        /// </summary>
        public string f_str_envioCorreoReporteTecnicoAdjunto(doc_documento p_obj_documento, string p_str_eid, string p_str_uid, int p_int_idUsuario,
            string[] p_arr_adjuntos, object p_obj_referencia, bool p_bol_html)
        {
            DataTable regla = tablas.f_dtt_ejecutarParametros("select destinatarios, asunto from gen_envioCorreo where envioCorreo_codigo like '9_%' and estrategia > 0 and id_subtipoDocumento = @p0 order by id",
                p_obj_documento.a_int_id_subtipoDocumento);
            string[] destinatarios = regla.Rows.Count == 0 ? new string[0]
                : regla.Rows[0]["destinatarios"].ToString().Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(d => d.Trim()).ToArray();
            if (destinatarios.Length == 0)
                return "No hay destinatarios para el reporte";
            string documento = p_obj_documento.a_str_prefijo + " - " + p_obj_documento.a_int_documento_numero;
            try
            {
                s_enviar(destinatarios, regla.Rows[0]["asunto"] == DBNull.Value || regla.Rows[0]["asunto"].ToString() == "" ? "Reporte técnico " + documento : regla.Rows[0]["asunto"].ToString(),
                    p_bol_html
                        ? "<p>Se adjunta el reporte técnico del documento " + documento + ".</p><p>" + m_str_urlSitio + "</p>"
                        : "Se adjunta el reporte técnico del documento " + documento + ".\n" + m_str_urlSitio,
                    p_bol_html, p_arr_adjuntos);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>Sends a mail to the recipients with the files given that exist; throws when it could not be sent.</summary>
        public static void s_enviar(string[] p_arr_destinatarios, string p_str_asunto, string p_str_cuerpo, bool p_bol_html, string[] p_arr_adjuntos)
        {
            using (var correo = new MailMessage { From = new MailAddress(ConfigurationManager.AppSettings["smtpRemitente"] ?? "brivinex@localhost"), Subject = p_str_asunto, Body = p_str_cuerpo, IsBodyHtml = p_bol_html })
            using (var cliente = new SmtpClient(ConfigurationManager.AppSettings["smtpServidor"], int.Parse(ConfigurationManager.AppSettings["smtpPuerto"] ?? "25")))
            {
                foreach (string d in p_arr_destinatarios)
                    correo.To.Add(d);
                foreach (string ruta in (p_arr_adjuntos ?? new string[0]).Where(File.Exists))
                    correo.Attachments.Add(new Attachment(ruta));
                cliente.Send(correo);
            }
        }
    }
}
