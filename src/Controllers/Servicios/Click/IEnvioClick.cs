namespace Controllers.Servicios.Click
{
    /// <summary>Tipos de confirmación que se envían a Click.</summary>
    public enum m_tipoConfirmacion
    {
        CONF_SERVICIO,
        CONF_IMAGEN,
        CONF_COMPLETO
    }

    /// <summary>Envío de confirmaciones a Click (ver EnvioClick).</summary>
    public interface IEnvioClick
    {
    }
}
