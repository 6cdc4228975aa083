using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace fenvovel_logica
{
    /// <summary>
    /// Descifrado de los valores de los enlaces de descarga (id de archivo y token "usuario:clave").
    /// Formato: Base64 de (IV de 16 bytes + AES-256-CBC PKCS7); la llave es el SHA-256 del texto
    /// dado o, si viene vacío, del setting llaveEnlaceArchivo.
    /// </summary>
    public class Seguridad
    {
        public string f_str_decriptar(string p_str_cifrado, string p_str_llave)
        {
            if (string.IsNullOrEmpty(p_str_llave))
                p_str_llave = ConfigurationManager.AppSettings["llaveEnlaceArchivo"] ?? "";
            byte[] l_byt_datos = Convert.FromBase64String(p_str_cifrado.Replace(' ', '+'));
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(p_str_llave));
                byte[] iv = new byte[16];
                Array.Copy(l_byt_datos, iv, 16);
                aes.IV = iv;
                using (ICryptoTransform dec = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(l_byt_datos, 16, l_byt_datos.Length - 16));
            }
        }
    }
}
