namespace samcore
{
    /// <summary>The document types; the value is doc_documento.id_tipoDocumento.</summary>
    public enum enu_tipoDocumento
    {
        SOLICITUD = 1,
        OT = 2,
        ot = 2
    }
}
