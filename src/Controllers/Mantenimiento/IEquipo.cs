/*
 * Declares equipment operations: creating and updating equipment from request strings, looking one
 * up by serial, reading a catalogue entry's fields, recording an event, listing a user's
 * equipment, and reading an equipment's variable settings.
 */
namespace Controllers.Mantenimiento
{
    public interface IEquipo
    {
        string f_str_crearEquipos(string p_str_request);
        string f_str_actualizarEquipos(string p_str_request);
        string f_str_consultarEquipo(string p_str_serial);
        string f_str_consultarCampos(string p_idCatalogoEquipo);
        string f_str_registrarEvento(string p_str_request);
        string f_str_listarEquipos(int id_usuario);
        string f_str_configuracionVariables(int t_idEquipo);
    }
}
