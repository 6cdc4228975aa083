using System;
using System.Configuration;
using System.Data;
using System.IO;
using capadatos.samm_datos;

namespace samcore
{
    /// <summary>Files attached to rows: the row in gen_archivo (tabla, idObjeto), the file in a folder.</summary>
    public partial interface IArchivo
    {
        DataTable p_dtt_archivosXTabla(string p_str_tabla, int p_int_idObjeto);
        string f_str_cargarArchivo(int p_int_idObjeto, string p_str_tabla, string p_str_descripcion, string p_str_base64, string p_str_nombreArchivo,
            string p_str_carpeta, bool p_bol_esPrincipal, int p_int_idUsuario, string p_str_uid, string p_str_eid);
    }

    public static partial class FabricaArchivo
    {
        public static IArchivo f_obj_obtenerArchivo()
        {
            return new GestionArchivo();
        }
    }

    public partial class GestionArchivo : IArchivo
    {
        public DataTable p_dtt_archivosXTabla(string p_str_tabla, int p_int_idObjeto)
        {
            return tablas.f_dtt_ejecutarParametros("select * from gen_archivo where tabla = @p0 and idObjeto = @p1 and active = 1", p_str_tabla, p_int_idObjeto);
        }

        /// <summary>Writes the file into the folder given (a server path; relative ones lie under ubicacionSitioPrincipal)
        /// and records it; "" = ok.</summary>
        public string f_str_cargarArchivo(int p_int_idObjeto, string p_str_tabla, string p_str_descripcion, string p_str_base64, string p_str_nombreArchivo,
            string p_str_carpeta, bool p_bol_esPrincipal, int p_int_idUsuario, string p_str_uid, string p_str_eid)
        {
            try
            {
                string l_str_carpeta = (p_str_carpeta ?? "").Replace('\\', Path.DirectorySeparatorChar);
                if (!Path.IsPathRooted(l_str_carpeta))
                    l_str_carpeta = Path.Combine((ConfigurationManager.AppSettings["ubicacionSitioPrincipal"] ?? "").Replace('\\', Path.DirectorySeparatorChar), l_str_carpeta);
                Directory.CreateDirectory(l_str_carpeta);
                File.WriteAllBytes(Path.Combine(l_str_carpeta, p_str_nombreArchivo), Convert.FromBase64String(p_str_base64));
                tablas.f_lng_ejecutarNoConsulta("insert into gen_archivo (archivo, tabla, idObjeto, descripcion, esPrincipal, uid, eid, id_usuario_creo) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                    p_str_nombreArchivo, p_str_tabla, p_int_idObjeto, p_str_descripcion, p_bol_esPrincipal, p_str_uid, p_str_eid, p_int_idUsuario);
                return "";
            }
            catch (Exception l_exc)
            {
                return l_exc.Message;
            }
        }
    }
}
