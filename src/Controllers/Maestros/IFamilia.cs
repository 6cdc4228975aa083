namespace Controllers.Maestros
{
    public interface IFamilia
    {
        string f_str_obtenerFamilias();
    }
}
