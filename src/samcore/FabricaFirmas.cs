/*
 * Stores a signature image as a file in a per-row folder and records it in gen_firma, answering
 * "ok|" with the insert's result or "error|" with a message. f_str_firmarReporteTecnico turns
 * Base64 text into bytes and hands them to f_str_firmarObjeto for table ort_reporteTecnico.
 * f_str_firmarObjeto then writes the file, optionally deactivates earlier signatures and inserts
 * the row, in that order.
 */
using System;
using System.Configuration;
using System.IO;
using capadatos.samm_datos;

namespace samcore
{
    /// <summary>Signatures: the image is kept under {ubicacionSitioPrincipal}\archivos\{tabla}\{id}\firmas\ with a gen_firma row.</summary>
    public interface IFirma
    {
        string f_str_firmarObjeto(int p_int_idObjeto, string p_str_tabla, string p_str_nombre, byte[] p_bte_imagen, bool p_bol_reemplazar = false,
            string p_str_origen = "", string p_str_formato = "", DateTime p_dat_fecha = default(DateTime));
        string f_str_firmarReporteTecnico(int p_int_idReporte, string p_str_firma, bool p_bol_reemplazar, string p_str_origen);
    }

    public static class FabricaFirmas
    {
        public static IFirma f_obj_obtenerFirma(string p_str_eid, int p_int_idUsuario)
        {
            return new Firma(p_str_eid, p_int_idUsuario);
        }
    }

    public class Firma : IFirma
    {
        private readonly string m_str_eid;
        private readonly int m_int_idUsuario;

        public Firma(string p_str_eid, int p_int_idUsuario)
        {
            m_str_eid = p_str_eid;
            m_int_idUsuario = p_int_idUsuario;
        }

        /// <summary>Stores the signature image of that row; with p_bol_reemplazar the earlier signatures of the row are deactivated. "ok|{idFirma}" or "error|…".</summary>
        public string f_str_firmarObjeto(int p_int_idObjeto, string p_str_tabla, string p_str_nombre, byte[] p_bte_imagen, bool p_bol_reemplazar = false,
            string p_str_origen = "", string p_str_formato = "", DateTime p_dat_fecha = default(DateTime))
        {
            if (p_bte_imagen == null || p_bte_imagen.Length == 0)
                return "error|La firma está vacía";
            try
            {
                // An empty format or "base64" gives a png file, and otherwise a leading dot is
                // dropped. With no name given, both ".jpg" and "jpg" give "firma_<ticks>.jpg".
                string extension = string.IsNullOrEmpty(p_str_formato) || p_str_formato == "base64" ? "png" : p_str_formato.TrimStart('.');
                string nombre = (string.IsNullOrEmpty(p_str_nombre) ? "firma_" + DateTime.Now.Ticks : p_str_nombre) + "." + extension;
                // With no ubicacionSitioPrincipal setting, the path starts at "archivos" and is
                // resolved against the current directory. CreateDirectory does nothing when the
                // folder exists, and WriteAllBytes overwrites a file of the same name.
                string carpeta = Path.Combine(ConfigurationManager.AppSettings["ubicacionSitioPrincipal"] ?? "", "archivos", p_str_tabla, p_int_idObjeto.ToString(), "firmas");
                Directory.CreateDirectory(carpeta);
                File.WriteAllBytes(Path.Combine(carpeta, nombre), p_bte_imagen);
                // The file is on disk before any row changes, so a failing database step leaves it
                // there. Deactivation comes before the insert, so the new signature is the only
                // active one for that tabla and idObjeto.
                if (p_bol_reemplazar)
                    tablas.f_lng_ejecutarNoConsulta("update gen_firma set active = 0 where tabla = @p0 and idObjeto = @p1", p_str_tabla, p_int_idObjeto);
                // The formato column keeps the text as sent ("base64", not "png"). A default date
                // is replaced by the current time.
                long id = tablas.f_lng_ejecutarNoConsulta("insert into gen_firma (tabla, idObjeto, archivo, origen, formato, fecha, id_usuario_creo) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    p_str_tabla, p_int_idObjeto, nombre, p_str_origen, p_str_formato, p_dat_fecha == default(DateTime) ? DateTime.Now : p_dat_fecha, m_int_idUsuario);
                return "ok|" + id;
            }
            catch (Exception ex)
            {
                return "error|" + ex.Message;
            }
        }

        /// <summary>Signs a technical report with a Base64 image (a data: prefix is dropped). "ok|{idFirma}" or "error|…".</summary>
        public string f_str_firmarReporteTecnico(int p_int_idReporte, string p_str_firma, bool p_bol_reemplazar, string p_str_origen)
        {
            byte[] imagen;
            try
            {
                // IndexOf returns -1 when there is no comma, so Substring(0) keeps the whole text.
                // For "data:image/png;base64,iVBOR..." only the part after the comma is decoded.
                imagen = Convert.FromBase64String(p_str_firma.Substring(p_str_firma.IndexOf(',') + 1));
            }
            catch (FormatException)
            {
                return "error|La firma no está en Base64";
            }
            // An empty name makes f_str_firmarObjeto generate one, and "base64" makes the file a
            // png.
            return f_str_firmarObjeto(p_int_idReporte, "ort_reporteTecnico", "", imagen, p_bol_reemplazar, p_str_origen, "base64");
        }
    }
}
