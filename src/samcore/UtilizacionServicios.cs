/*
 * Logs each service request, and later its outcome, in seg_registroPeticion. Registering inserts
 * the row first because its new id names the file the body is written to, and that file's path is
 * then stored back in the row. Marking the answer updates the same row through the id that
 * registration returned.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using capadatos.samm_datos;

namespace samcore
{
    /// <summary>The request log: a seg_registroPeticion row per call, and its body under plantillas/logs/{metodo}/.</summary>
    public interface IUtilizacionServicios
    {
        int f_int_registrarPeticion(int p_int_idUsuario, string p_str_origen, string p_str_modulo, string p_str_metodo, string p_str_cuerpo);
        void s_marcarRespuestaPeticion(int p_int_idPeticion, bool p_bol_exitosa, string p_str_respuesta, bool p_bol_reenviar = false, string p_str_detalle = null);
    }

    public static class FabricaUtilizacionServicios
    {
        public static IUtilizacionServicios f_obtenerUtilizacionServicios()
        {
            return new UtilizacionServicios();
        }
    }

    public class UtilizacionServicios : IUtilizacionServicios
    {
        /// <summary>
        /// Splits an origin of the form "[x] [y]" into the ip and url columns (x and y); the first
        /// group is lazy, so y may hold brackets. Without a match both columns get null, while
        /// origen keeps the whole text.
        /// </summary>
        private static readonly Regex m_rgx_origen = new Regex(@"^\[(.*?)\] \[(.*)\]$");

        public static string f_str_rutaCuerpo(string p_str_metodo, int p_int_idPeticion)
        {
            // Outside an ASP.NET host AppDomainAppPath is null and the base directory is used;
            // metodo "m" and id 42 give <root>/plantillas/logs/m/42_request.txt.
            return Path.Combine(HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory, "plantillas", "logs", p_str_metodo, p_int_idPeticion + "_request.txt");
        }

        public int f_int_registrarPeticion(int p_int_idUsuario, string p_str_origen, string p_str_modulo, string p_str_metodo, string p_str_cuerpo)
        {
            Match origen = m_rgx_origen.Match(p_str_origen ?? "");
            // The long result is taken as the new row's id; the body is kept in registroPeticion
            // as well as in the file.
            int id = (int)tablas.f_lng_ejecutarNoConsulta(
                "insert into seg_registroPeticion (id_usuario, origen, ip, url, modulo, aplicacion, registroPeticion, fechacreacion) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, now())",
                p_int_idUsuario, p_str_origen, origen.Success ? origen.Groups[1].Value : null, origen.Success ? origen.Groups[2].Value : null,
                p_str_modulo, p_str_metodo, p_str_cuerpo);
            string ruta = f_str_rutaCuerpo(p_str_metodo, id);
            // Creates the per-method folder on first use and does nothing when it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(ruta));
            File.WriteAllText(ruta, p_str_cuerpo ?? "");
            tablas.f_lng_ejecutarNoConsulta("update seg_registroPeticion set rutaJSON = @p0 where id = @p1", ruta, id);
            return id;
        }

        public void s_marcarRespuestaPeticion(int p_int_idPeticion, bool p_bol_exitosa, string p_str_respuesta, bool p_bol_reenviar = false, string p_str_detalle = null)
        {
            tablas.f_lng_ejecutarNoConsulta(
                "update seg_registroPeticion set esExitosa = @p0, mensajeRespuesta = @p1, reenviar = @p2, detalle = @p3, fechaRespuesta = now() where id = @p4",
                p_bol_exitosa, p_str_respuesta, p_bol_reenviar, p_str_detalle, p_int_idPeticion);
        }
    }
}
