/*
 * Notification request body: To is required, and data-annotation validation caps Title at 30 and
 * Body at 60 characters.
 */
using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.Web.Compilation;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace BRIVINEX.Controllers.Notificaciones
{
    public class NotificacionesRequest
    {
        [Required]
        public string To { get; set; }

        [StringLength(30)]
        public string Title { get; set; }

        [StringLength(60)]
        public string Body { get; set; }

    }
}
