/*
 * Email request body: subject, body, recipient and Bcc lists, a reply-to address, and attachments
 * given as a name plus Base64 content.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Web.Compilation;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace BRIVINEX.Models.Request
{
    public class EnviarCorreoRequest
    {
        public string Asunto { get; set; }
        public string Cuerpo { get; set; }
        public List<String> Receptores { get; set; }
        public List<String> Bcc { get; set; }
        public string ResponderA { get; set; }
        public List<ArchivoCorreoRequest> Archivos { get; set; }
        /// <summary>
        /// Defaults to 0 when omitted, because int is not nullable.
        /// </summary>
        public int IdEnvioCorreo { get; set; }
    }


    public class ArchivoCorreoRequest
    {
        public string Nombre { get; set; }
        public string Base64 { get; set; }
    }
}
