namespace samcore
{
    /// <summary>Work-order state codes (doc_estadoTipoDocumento.estadoTipoDocumento_codigo) the Click reports move a ticket to.</summary>
    public enum enu_estadosSharepointCLARO
    {
        FINALIZADO_EJECUTADO,
        EN_EJECUCION,
        PENDIENTE_POR_APROBAR_COTIZACION_CLARO
    }
}
