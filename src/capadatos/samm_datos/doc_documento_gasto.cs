namespace capadatos.samm_datos
{
    /// <summary>The documents of kind gasto (view doc_documento_gasto of doc_documento).</summary>
    public class doc_documento_gasto : doc_documento
    {
        public doc_documento_gasto(int idUsuario) : base("doc_documento_gasto", idUsuario) { }
        public doc_documento_gasto(int id, int idUsuario) : base("doc_documento_gasto", id, idUsuario) { }
    }
}
