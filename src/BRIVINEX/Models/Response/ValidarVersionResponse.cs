/*
 * Version-check answer: the changes per version, the client's support details and the released
 * version, all built from the DetalleVersionCliente types.
 */
namespace BRIVINEX.Models.Response
{
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Web.Compilation;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;

    public class ValidarVersionResponse
    {
        public List<SolicitudesAcercaIDAE> SolicitudesAcercaIDAE { get; set; }

        public DetalleVersionCliente DetalleVersionCliente { get; set; }

        public string VersionLiberada { get; set; }
    }
}
