namespace samcore
{
    /// <summary>The document kinds, by the fixed ids of doc_tipoDocumento (both spellings the callers use).</summary>
    public enum enu_tipoDocumento
    {
        solicitud = 1, SOLICITUD = 1,
        ot = 2, OT = 2, Servicio = 2,
        cotizacion = 3,
        entrada = 4,
        salida = 5,
        gasto = 6,
        alquiler = 7
    }
}
