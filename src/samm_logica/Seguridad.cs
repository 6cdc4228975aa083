namespace samm_logica
{
    public static partial class Seguridad
    {
        /// <summary>The third party (tercero) a client user belongs to, else 0.</summary>
        public static int f_int_terceroClienteAutenticado(int p_int_idUsuario, string p_str_eid)
        {
            return samcore.FabricaUsuario.f_obtenerUsuario(p_int_idUsuario, p_str_eid, "").f_int_terceroClienteAutenticado(p_int_idUsuario, p_str_eid);
        }
    }
}
