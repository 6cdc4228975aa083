using System;
using System.IO;
using System.Web;
using capadatos.samm_datos;

namespace samcore
{
    /// <summary>Files: attachments kept in a folder with a gen_archivo row each, and text files under the site.</summary>
    public interface IArchivo
    {
        string f_str_cargarArchivo(int p_int_idObjeto, string p_str_tabla, string p_str_descripcion, string p_str_base64, string p_str_nombre, string p_str_carpeta, bool p_bol_principal, int p_int_idUsuario, string p_str_uid, string p_str_eid);
        string f_str_crearYalamacenarTxt(string p_str_archivo, string p_str_carpetaRelativaSitio, string p_str_contenido);
        byte[] f_bte_decodificarArchivo(string p_str_datos, string p_str_codificacion);
        string f_str_leerArchivoTxt(string p_str_ruta, out string p_str_mensaje, bool p_bol_borrar);
    }

    public static class FabricaArchivo
    {
        public static IArchivo f_obj_obtenerArchivo()
        {
            return new Archivo(0, "", "");
        }
    }

    public partial class Archivo : IArchivo
    {
        private static string f_str_ruta(string p_str_ruta)
        {
            return p_str_ruta.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>Writes the file into the folder and adds its gen_archivo row; "" when it worked, else the error.</summary>
        public string f_str_cargarArchivo(int p_int_idObjeto, string p_str_tabla, string p_str_descripcion, string p_str_base64, string p_str_nombre, string p_str_carpeta, bool p_bol_principal, int p_int_idUsuario, string p_str_uid, string p_str_eid)
        {
            try
            {
                Directory.CreateDirectory(f_str_ruta(p_str_carpeta));
                File.WriteAllBytes(Path.Combine(f_str_ruta(p_str_carpeta), p_str_nombre), f_bte_decodificarArchivo(p_str_base64, "base64"));
            }
            catch (Exception ex)
            {
                return "error|" + ex.Message;
            }
            return new gen_archivo(p_int_idUsuario)
            {
                a_int_idObjeto = p_int_idObjeto,
                a_str_tabla = p_str_tabla,
                a_str_archivo = p_str_nombre,
                a_str_descripcion = p_str_descripcion,
                a_bol_esPrincipal = p_bol_principal
            }.f_strInsertar(p_str_uid, p_str_eid);
        }

        /// <summary>Writes (or overwrites) ~/{carpeta}/{archivo}, creating the folder; "ok|{ruta}" when it worked, else "error|…".</summary>
        public string f_str_crearYalamacenarTxt(string p_str_archivo, string p_str_carpetaRelativaSitio, string p_str_contenido)
        {
            try
            {
                string carpeta = Path.Combine(HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory, f_str_ruta(p_str_carpetaRelativaSitio));
                Directory.CreateDirectory(carpeta);
                File.WriteAllText(Path.Combine(carpeta, p_str_archivo), p_str_contenido);
                return "ok|" + Path.Combine(carpeta, p_str_archivo);
            }
            catch (Exception ex)
            {
                return "error|" + ex.Message;
            }
        }

        /// <summary>The bytes of the data in that encoding (base64, with or without a data: prefix; otherwise the text's UTF-8 bytes).</summary>
        public byte[] f_bte_decodificarArchivo(string p_str_datos, string p_str_codificacion)
        {
            if (string.Equals(p_str_codificacion, "base64", StringComparison.OrdinalIgnoreCase))
                return Convert.FromBase64String(p_str_datos.Contains(",") ? p_str_datos.Substring(p_str_datos.IndexOf(',') + 1) : p_str_datos);
            return System.Text.Encoding.UTF8.GetBytes(p_str_datos);
        }

        /// <summary>The text of the file ("" with the reason in p_str_mensaje when it can't be read); p_bol_borrar deletes it after reading.</summary>
        public string f_str_leerArchivoTxt(string p_str_ruta, out string p_str_mensaje, bool p_bol_borrar)
        {
            p_str_mensaje = "";
            try
            {
                string ruta = f_str_ruta(p_str_ruta);
                if (!File.Exists(ruta))
                {
                    p_str_mensaje = "No existe el archivo " + p_str_ruta;
                    return "";
                }
                string texto = File.ReadAllText(ruta);
                if (p_bol_borrar)
                    File.Delete(ruta);
                return texto;
            }
            catch (Exception ex)
            {
                p_str_mensaje = ex.Message;
                return "";
            }
        }
    }
}
