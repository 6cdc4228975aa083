using System;

namespace Controllers.Activos
{
    /// <summary>Readings of an equipment's variable attributes, as JSON array text.</summary>
    public interface IVariable
    {
        string f_str_consultarVariables(int p_int_idEquipo, DateTime p_dat_fechaInicial, DateTime p_dat_fechaFinal);
        string f_str_consultarVariables(int p_int_idEquipo);
        string f_str_consultarVariables(int p_int_idEquipo, int p_int_idUltimo);
        string f_str_listarVariables();
    }
}
