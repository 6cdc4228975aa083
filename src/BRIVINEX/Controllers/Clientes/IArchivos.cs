namespace BRIVINEX.Controllers.Clientes
{
    /// <summary>Archivos de clientes (ver Archivos).</summary>
    public interface IArchivos
    {
        string f_str_obtenerArchivo(string p_str_idArchivo, string p_str_token);
    }
}
