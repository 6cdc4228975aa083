using System;
using System.Data;
using System.IO;
using System.Linq;

namespace samcore
{
    public interface IArchivo
    {
        DataTable f_dtt_obtenerArchivoBase64(string p_str_carpeta, string p_str_tabla, int p_int_idObjeto, bool p_bol_principal);
    }

    public static partial class FabricaArchivo
    {
        public static IArchivo f_obj_obtenerArchivo()
        {
            return new ArchivoDisco();
        }
    }

    /// <summary>The files kept on disk under &lt;carpeta&gt; (…\archivos\&lt;tabla&gt;\&lt;id&gt;\principal\ for the main file).</summary>
    public partial class ArchivoDisco : IArchivo
    {
        /// <summary>The files of the folder (only the first when p_bol_principal) as rows nombreArchivo, archivo (base64).</summary>
        public DataTable f_dtt_obtenerArchivoBase64(string p_str_carpeta, string p_str_tabla, int p_int_idObjeto, bool p_bol_principal)
        {
            var datos = new DataTable(p_str_tabla);
            datos.Columns.Add("nombreArchivo");
            datos.Columns.Add("archivo");
            string carpeta = p_str_carpeta.Replace('\\', Path.DirectorySeparatorChar);
            if (!Directory.Exists(carpeta))
                return datos;
            var archivos = Directory.GetFiles(carpeta).OrderBy(a => a).ToList();
            foreach (string archivo in p_bol_principal ? archivos.Take(1) : archivos)
                datos.Rows.Add(Path.GetFileName(archivo), Convert.ToBase64String(File.ReadAllBytes(archivo)));
            return datos;
        }
    }
}
