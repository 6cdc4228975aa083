namespace Controllers.Maestros
{
    public interface IMaestro
    {
        string f_str_listarMaestro(string p_str_tabla, string filtro);
        string f_str_listarMaestro(string p_str_request);
    }
}
