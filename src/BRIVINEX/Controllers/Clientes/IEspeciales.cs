namespace BRIVINEX.Controllers.Clientes
{
    /// <summary>The work a customer's own integration needs on its documents.</summary>
    public interface IEspeciales
    {
        string f_str_crearDocumentoSELVIRO(int p_int_idDocumento);
    }
}
