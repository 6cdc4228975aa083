using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using capadatos.samm_datos;
using samcore.Modelos.Utilitario;

namespace samcore
{
    /// <summary>Attached files: kept under {PathSammweb}\archivos\{tabla}\{idObjeto}\ (the main one in principal\) with a gen_archivo row each.</summary>
    public interface IArchivo
    {
        string PathSammweb { set; }
        string UriSammweb { set; }
        string f_str_cargarArchivo(int p_int_idObjeto, string p_str_tabla, string p_str_descripcion, string p_str_base64, string p_str_nombre, string p_str_carpeta, bool p_bol_principal, int p_int_idUsuario, string p_str_uid, string p_str_eid);
        void f_calcularTamanoArchivos();
        /// <summary>The active gen_archivo rows of the files attached to that row of that table.</summary>
        DataTable p_dtt_archivosXTabla(string p_str_tabla, int p_int_idObjeto);
        Task<IEnumerable<Adjunto>> f_lst_obtenerArchivosXTablaAsync(string p_str_tabla, string p_str_id);
        DataTable f_dtt_obtenerArchivoBase64(string p_str_carpeta, string p_str_tabla, int p_int_idObjeto, bool p_bol_principal);
        string f_str_moverArchivo(string p_str_nombreArchivo, string p_str_carpetaOrigen, string p_str_carpetaDestino);
        string f_str_crearYalamacenarTxt(string p_str_archivo, string p_str_carpetaRelativaSitio, string p_str_contenido);
        byte[] f_bte_decodificarArchivo(string p_str_datos, string p_str_codificacion);
        string f_str_leerArchivoTxt(string p_str_ruta, out string p_str_mensaje, bool p_bol_borrar);
    }

    public static class FabricaArchivo
    {
        public static IArchivo f_obj_obtenerArchivo()
        {
            return f_obj_obtenerArchivo(0, "", "");
        }

        public static IArchivo f_obj_obtenerArchivo(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new Archivo(p_int_idUsuario, p_str_eid, p_str_uid)
            {
                PathSammweb = ConfigurationManager.AppSettings["ubicacionSitioPrincipal"],
                UriSammweb = ConfigurationManager.AppSettings["sitioSammWeb"]
            };
        }
    }

    /// <summary>The file service (fields, PathSammweb and constructor in Archivo.cs).</summary>
    public partial class Archivo : IArchivo
    {
        public string UriSammweb { get; set; }

        private string f_str_ruta(DataRow p_dtr_archivo)
        {
            return Path.Combine(PathSammweb ?? "", "archivos", p_dtr_archivo["tabla"].ToString(), p_dtr_archivo["idObjeto"].ToString(),
                Convert.ToBoolean(p_dtr_archivo["esPrincipal"]) ? "principal" : "", p_dtr_archivo["archivo"].ToString());
        }

        /// <summary>Writes the file into the folder and adds its gen_archivo row; "" when it worked, else the error.</summary>
        public string f_str_cargarArchivo(int p_int_idObjeto, string p_str_tabla, string p_str_descripcion, string p_str_base64, string p_str_nombre, string p_str_carpeta, bool p_bol_principal, int p_int_idUsuario, string p_str_uid, string p_str_eid)
        {
            try
            {
                string carpeta = p_bol_principal ? Path.Combine(p_str_carpeta, "principal") : p_str_carpeta;
                Directory.CreateDirectory(carpeta);
                File.WriteAllBytes(Path.Combine(carpeta, p_str_nombre), Convert.FromBase64String(p_str_base64));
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

        /// <summary>Stores in each active gen_archivo row the size in bytes of its file (null when the file is missing).</summary>
        public void f_calcularTamanoArchivos()
        {
            foreach (DataRow archivo in gen_archivo.f_dttgen_archivos("active = 1", "id", "id, tabla, idObjeto, archivo, esPrincipal", m_str_eid).Rows)
            {
                var info = new FileInfo(f_str_ruta(archivo));
                tablas.f_lng_ejecutarNoConsulta("update gen_archivo set tamano = @p0 where id = @p1", info.Exists ? (object)info.Length : null, archivo["id"]);
            }
        }

        /// <summary>The active files of one record of a table, with the address the SAMM web site serves them at.</summary>
        public Task<IEnumerable<Adjunto>> f_lst_obtenerArchivosXTablaAsync(string p_str_tabla, string p_str_id)
        {
            DataTable archivos = tablas.f_dtt_ejecutarParametros(
                "select id, tabla, idObjeto, archivo, descripcion, esPrincipal from gen_archivo where tabla = @p0 and idObjeto = @p1 and active = 1 order by id", p_str_tabla, p_str_id);
            IEnumerable<Adjunto> lista = archivos.Rows.Cast<DataRow>().Select(a => new Adjunto
            {
                Nombre = a["archivo"].ToString(),
                Url = (UriSammweb ?? "") + "archivos/" + a["tabla"] + "/" + a["idObjeto"] + "/" + (Convert.ToBoolean(a["esPrincipal"]) ? "principal/" : "") + Uri.EscapeDataString(a["archivo"].ToString()),
                Descripcion = a["descripcion"].ToString(),
                TipoArchivo = Path.GetExtension(a["archivo"].ToString()).TrimStart('.').ToLowerInvariant()
            }).ToList();
            return Task.FromResult(lista);
        }

        /// <summary>The files of the folder of a record (only its main ones, the active gen_archivo rows marked
        /// esPrincipal, when p_bol_principal): columns nombreArchivo and archivo (the content as base64).</summary>
        public DataTable f_dtt_obtenerArchivoBase64(string p_str_carpeta, string p_str_tabla, int p_int_idObjeto, bool p_bol_principal)
        {
            var archivos = new DataTable();
            archivos.Columns.Add("nombreArchivo", typeof(string));
            archivos.Columns.Add("archivo", typeof(string));
            string carpeta = f_str_rutaLocal(p_str_carpeta);
            if (!Directory.Exists(carpeta))
                return archivos;
            HashSet<string> principales = null;
            if (p_bol_principal)
                principales = new HashSet<string>(tablas.f_dtt_ejecutarParametros(
                    "select archivo from gen_archivo where tabla = @p0 and idObjeto = @p1 and esPrincipal = 1 and active = 1", p_str_tabla, p_int_idObjeto)
                    .Rows.Cast<DataRow>().Select(r => r[0].ToString()), StringComparer.OrdinalIgnoreCase);
            foreach (string ruta in Directory.GetFiles(carpeta).OrderBy(r => r))
            {
                string nombre = Path.GetFileName(ruta);
                if (principales == null || principales.Contains(nombre))
                    archivos.Rows.Add(nombre, Convert.ToBase64String(File.ReadAllBytes(ruta)));
            }
            return archivos;
        }

        /// <summary>Moves a file of a folder into another one (created when missing); "" when it worked or there is
        /// no such file, else the error.</summary>
        public string f_str_moverArchivo(string p_str_nombreArchivo, string p_str_carpetaOrigen, string p_str_carpetaDestino)
        {
            try
            {
                string origen = Path.Combine(f_str_rutaLocal(p_str_carpetaOrigen), p_str_nombreArchivo);
                if (!File.Exists(origen))
                    return "";
                string destino = f_str_rutaLocal(p_str_carpetaDestino);
                Directory.CreateDirectory(destino);
                File.Move(origen, Path.Combine(destino, p_str_nombreArchivo));
                return "";
            }
            catch (Exception ex)
            {
                return "error|" + ex.Message;
            }
        }

        /// <summary>A folder the callers write with Windows separators, on this machine.</summary>
        private static string f_str_rutaLocal(string p_str_ruta)
        {
            return p_str_ruta.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>Writes (or overwrites) ~/{carpeta}/{archivo}, creating the folder; "ok|{ruta}" when it worked, else "error|…".</summary>
        public string f_str_crearYalamacenarTxt(string p_str_archivo, string p_str_carpetaRelativaSitio, string p_str_contenido)
        {
            try
            {
                string carpeta = Path.Combine(HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory, f_str_rutaLocal(p_str_carpetaRelativaSitio));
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
                string ruta = f_str_rutaLocal(p_str_ruta);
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
