namespace Controllers.Servicio
{
    public interface IGasto
    {
        int m_int_idUsuario { get; set; }
        string m_str_eid { get; set; }
        string m_str_uid { get; set; }
        string f_str_obtenerCatalogoGasto();
    }
}
