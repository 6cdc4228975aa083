using System.Collections.Generic;

namespace samcore.Modelos
{
    /// <summary>A mail to send: receivers, bcc, reply-to and attachments in base64.</summary>
    public class CorreoModel
    {
        public int m_int_idEnvioCorreo { get; set; }
        public List<ArchivoCorreoModel> m_str_archivos { get; set; }
        public string m_str_asunto { get; set; }
        public string m_str_cuerpo { get; set; }
        public List<string> m_str_receptores { get; set; }
        public string m_str_responderA { get; set; }
        public List<string> m_str_bcc { get; set; }
    }
}
