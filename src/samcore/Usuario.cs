using System;
using System.Security.Cryptography;
using System.Text;

namespace samcore
{
    public struct est_validacionUsuario
    {
        public bool bln_autenticado;
        public string str_mensaje;
    }

    public interface IUsuario
    {
        est_validacionUsuario f_est_validarUsuario(string p_str_usuario, string p_str_clave, string p_str_codExec, string p_str_claveGuardada);
    }

    public static class FabricaUsuario
    {
        public static IUsuario f_obtenerUsuario()
        {
            return new GestionUsuario(0, "01", "");
        }

        public static IUsuario f_obtenerUsuario(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new GestionUsuario(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    /// <summary>Users of the business layer; passwords are kept as the hex SHA-256 of their text.</summary>
    public class GestionUsuario : IUsuario
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;
        private readonly string m_str_uid;

        public GestionUsuario(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        public static string f_str_cifrarClave(string p_str_clave)
        {
            using (var sha = SHA256.Create())
            {
                var texto = new StringBuilder();
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(p_str_clave ?? "")))
                    texto.Append(b.ToString("x2"));
                return texto.ToString();
            }
        }

        public est_validacionUsuario f_est_validarUsuario(string p_str_usuario, string p_str_clave, string p_str_codExec, string p_str_claveGuardada)
        {
            bool valido = !string.IsNullOrEmpty(p_str_usuario) && p_str_claveGuardada != null
                && string.Equals(f_str_cifrarClave(p_str_clave), p_str_claveGuardada, StringComparison.OrdinalIgnoreCase);
            return new est_validacionUsuario { bln_autenticado = valido, str_mensaje = valido ? "" : "usuario o clave incorrectos" };
        }
    }
}
