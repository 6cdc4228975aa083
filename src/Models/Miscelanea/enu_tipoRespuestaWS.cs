namespace Models.Miscelanea
{
    /// <summary>The codes a web-service reply carries (its ToString is the reply's "codigo").</summary>
    public enum enu_tipoRespuestaWS
    {
        datoNoExistente
    }
}
