namespace BRIVINEX.View
{
    public partial class DescargarArchivo
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ErrorMessageId;
    }
}
