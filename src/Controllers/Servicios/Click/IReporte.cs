namespace Controllers.Servicios.Click
{
    /// <summary>Reportes que llegan de Click (ver Reporte).</summary>
    public interface IReporte
    {
        string f_str_reportar(string p_str_request, out string p_str_codigo);
    }
}
