// Stand-in while Controllers/Mantenimiento/Equipo.cs is out of the build (issue 6 brings it in): only the members
// the Ciber synchronisation calls. Delete this file when Equipo.cs compiles.
namespace Controllers.Mantenimiento
{
    public class Equipo
    {
        public Equipo(int p_int_idUsuario, string p_str_eid, string p_str_uid) { }

        public string f_str_crearEquipos(string p_str_request)
        {
            return "error|La gestión de equipos no está en esta compilación";
        }
    }
}
