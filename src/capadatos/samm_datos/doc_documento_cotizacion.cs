namespace capadatos.samm_datos
{
    /// <summary>The documents of kind cotizacion (view doc_documento_cotizacion of doc_documento).</summary>
    public class doc_documento_cotizacion : doc_documento
    {
        public doc_documento_cotizacion(int idUsuario) : base("doc_documento_cotizacion", idUsuario) { }
        public doc_documento_cotizacion(int id, int idUsuario) : base("doc_documento_cotizacion", id, idUsuario) { }
    }
}
