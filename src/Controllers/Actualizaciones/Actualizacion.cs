/*
 * Decodes a Base64 licence string of the form "key|clientVersion" and looks up that key's support
 * details. It also fetches the change requests between the client's version and the latest
 * released version, both through the samcore update object made in the constructor. It returns all
 * of this as one compact JSON reply. Detail values and change texts are Base64-encoded, and
 * version labels are re-coded by f_str_convertirVersion before they are sent.
 */
using System;
using System.Data;
using Newtonsoft.Json;
using BRIVINEX.Models;
using BRIVINEX.Models.Response;
using System.Text;
using System.Linq;
using System.Xml;

namespace Controllers.Actualizaciones
{
    public class Actualizacion : IActualizacion
    {
        /// <summary>
        /// Built once per instance by the samcore factory from the same user id, eid and uid that
        /// are kept in the properties below.
        /// </summary>
        private readonly samcore.Actualizacion.IActualizacion a_actualizacion;

        public int m_int_idUsuario { get; }

        public string m_str_eid { get; }

        public string m_str_uid { get; }
        public Actualizacion(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
            a_actualizacion = samcore.Actualizacion.FabricaActualizacion.f_obtenerActualizacion(p_int_idUsuario, p_str_eid, p_str_uid);
        }

        /// <summary>
        /// Decodes the input as ASCII after Base64. An input with no '|' makes the index [1] below
        /// throw. The order is: released version first, then the client detail, then the change
        /// requests between the two versions.
        /// </summary>
        public string f_str_validarVersion(string p_str_licencia_version)
        {
            var temp = UTF8Encoding.ASCII.GetString(Convert.FromBase64String(p_str_licencia_version));
            string v_str_llave = temp.Split('|')[0];
            string t_str_versionCliente = temp.Split('|')[1];
            string t_str_versionLiberada = a_actualizacion.f_str_utlimaVersionLiberada();

            var v_dtt_detalleVersionCliente = a_actualizacion.f_dtt_obtenerDetalleVersionCliente(v_str_llave);
            var v_dtt_solicitudesAcerca = a_actualizacion.f_dtt_obtenerSolicitudesAcerca(t_str_versionCliente, t_str_versionLiberada);

            // Keeps only the first detail row, or null when the table is empty. Each column is
            // converted to its string form and then Base64-encoded.
            var t_DetalleVersionCliente = v_dtt_detalleVersionCliente.Rows.Cast<DataRow>()
                                            .Select(dr => new
                                            {
                                                detalleHorasDisponibles = dr["horas"].ToString(),
                                                fechaVencimiento = dr["fechaVencimiento"].ToString(),
                                                soporteActivo = dr["soporteActivo"].ToString()
                                            }).ToList()
                                            .Select(t => new DetalleVersionCliente
                                            {
                                                descripcionHorasDisponibles = f_str_convertirToBase64(t.detalleHorasDisponibles),
                                                fechaVencimiento = f_str_convertirToBase64(t.fechaVencimiento),
                                                soporteActivo = f_str_convertirToBase64(t.soporteActivo)
                                            }).ToList().FirstOrDefault();

            // Versions sort by their parts, each padded to the same width, so "1.10" comes after "1.9".
            var t_SolicitudesAcercaIDAE = v_dtt_solicitudesAcerca.AsEnumerable()
                            .Select(x => new { version = x["version"].ToString(), cambio = f_str_convertirToBase64(x["cambio"].ToString()) })
                            .GroupBy(x => new { x.version })
                            .OrderByDescending(x => string.Join(".", x.Key.version.Split('.').Select(p => p.PadLeft(10, '0'))))
                            .Select(x => new SolicitudesAcercaIDAE
                            {
                                cambio = x.Select(r => r.cambio).ToList(),
                                version = f_str_convertirVersion(x.Key.version.ToString())
                            }).ToList();

            // Skipped when there are no change requests, so an empty list is serialized as it is.
            if (t_SolicitudesAcercaIDAE.Count > 0)
            {
                int finalRange = t_SolicitudesAcercaIDAE.FindIndex(x => x.version == t_str_versionCliente);
                int initialRange = t_SolicitudesAcercaIDAE.FindIndex(x => x.version == t_str_versionLiberada);
                // The list is newest first, so the released version sits at the lower index. The
                // count finalRange - initialRange + 1 takes both ends inclusive, e.g. initialRange
                // 0 and finalRange 3 keep 4 entries.
                t_SolicitudesAcercaIDAE = t_SolicitudesAcercaIDAE.GetRange(initialRange, (finalRange - (initialRange - 1)));
            }

            // Formatting.None gives single-line JSON with no indentation.
            string t_str_respuesta = JsonConvert.SerializeObject(new ValidarVersionResponse
            {
                DetalleVersionCliente = t_DetalleVersionCliente,
                SolicitudesAcercaIDAE = t_SolicitudesAcercaIDAE,
                VersionLiberada = t_str_versionLiberada
            },
            Newtonsoft.Json.Formatting.None);

            return t_str_respuesta;
        }

        /// <summary>
        /// Base64 of the UTF-8 bytes, so any text, accents included, reaches the JSON as plain
        /// ASCII.
        /// </summary>
        private string f_str_convertirToBase64(string p_str_valor)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(p_str_valor));
        }

        private string f_str_convertirVersion(string p_str_version)
        {
            string resultante = string.Empty;
            foreach (var item in p_str_version.Split('.'))
            {
                int total = 0;
                for (int i = 0; i < item.Length; i++)
                {
                    // The character's position is counted as well as its value, so "10" and "01"
                    // give different totals.
                    total += i;
                    var isInt = int.TryParse(item.Substring(i, 1), out int test);
                    if (isInt)
                    {
                        total += test;
                    }
                    else
                    {
                        // Letters are upper-cased, and their char code minus 55 is used, so 'A'
                        // (65) counts as 10 and 'a' does too.
                        total += Convert.ToChar(item.Substring(i, 1).ToUpper()) - 55;
                    }
                }
                resultante = resultante + total.ToString() + ".";
            };

            // Drops the trailing dot and adds the unconverted first part in front.
            resultante = p_str_version.Split('.')[0] + "." + resultante.Substring(0, resultante.Length - 1);
            return resultante;
        }
    }
}
