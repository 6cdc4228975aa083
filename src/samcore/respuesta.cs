namespace samcore
{
    /// <summary>The outcome written in front of each logged answer; the callers use every spelling listed.</summary>
    public enum respuesta
    {
        ok, Ok, error, Error, ERROR, ERROR_FATAL, Exception,
        exito, Exito, exitosa, exitoso, EXITOSO, correcto, CORRECTO,
        Buena, mala, Ninguna
    }
}
