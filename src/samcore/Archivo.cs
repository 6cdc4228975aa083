// The files attached to table rows: gen_archivo holds one row per file (tabla, idObjeto, archivo = its name,
// esPrincipal), and the file itself lies under <PathSammweb>\archivos\<tabla>\<id>\ (the main one in principal\).
using System;
using System.Data;
using System.IO;
using capadatos.samm_datos;

namespace samcore
{
    public partial class Archivo
    {
        protected int m_int_idUsuario;
        protected string m_str_eid;
        protected string m_str_uid;

        /// <summary>The main site's folder (appSetting ubicacionSitioPrincipal).</summary>
        public string PathSammweb { get; set; }

        public Archivo(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>The main file of the row id of tabla as base64, or "" when it has none.</summary>
        public string f_str_base64ArchivoPrincipal(string p_str_tabla, int p_int_id)
        {
            DataTable principal = tablas.f_dtt_ejecutarParametros(
                "select archivo from gen_archivo where tabla = @p0 and idObjeto = @p1 and esPrincipal = 1 and active = 1 order by id desc", p_str_tabla, p_int_id);
            if (principal.Rows.Count == 0)
                return "";
            string ruta = (PathSammweb + "\\archivos\\" + p_str_tabla + "\\" + p_int_id + "\\principal\\" + principal.Rows[0]["archivo"])
                .Replace('\\', Path.DirectorySeparatorChar);
            return File.Exists(ruta) ? Convert.ToBase64String(File.ReadAllBytes(ruta)) : "";
        }
    }
}
