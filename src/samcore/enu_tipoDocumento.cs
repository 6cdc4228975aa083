namespace samcore
{
    /// <summary>The document kinds, by their id in doc_subtipoDocumento.id_tipoDocumento.</summary>
    public enum enu_tipoDocumento
    {
        SOLICITUD = 1,
        OT = 2,
        Servicio = 2
    }
}
