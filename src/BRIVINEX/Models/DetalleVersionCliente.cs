/*
 * Parts of a version-check answer: the client's support details, kept as plain strings, and the
 * list of changes per version. ValidarVersionResponse nests both.
 */
namespace BRIVINEX.Models
{
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Web.Compilation;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;

    public class DetalleVersionCliente
    {
        public string descripcionHorasDisponibles { get; set; }

        public string soporteActivo { get; set; }

        public string fechaVencimiento { get; set; }
    }

    public class SolicitudesAcercaIDAE
    {
        public string version { get; set; }

        public List<string> cambio { get; set; }
    }
}
