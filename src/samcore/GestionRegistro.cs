// Writes rows from the JSON items of a request: each key that names a column is set, through the table class's
// a_<tipo>_<columna> property (s_asignarCampos) or by the column's own name (s_asignarColumnas); other keys are left out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    internal static class GestionRegistro
    {
        /// <summary>Sets each property a_xxx_&lt;key&gt; the JSON names (not id nor active); an empty value of a non-text column is left out.</summary>
        internal static void s_asignarCampos(registro p_reg_registro, JObject p_job_campos)
        {
            PropertyInfo[] propiedades = p_reg_registro.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (JProperty campo in p_job_campos.Properties())
            {
                if (campo.Name.Equals("id", StringComparison.OrdinalIgnoreCase) || campo.Name.Equals("active", StringComparison.OrdinalIgnoreCase))
                    continue;
                PropertyInfo propiedad = propiedades.FirstOrDefault(p => p.CanWrite && p.Name.Length > 6
                    && p.Name.Substring(6).Equals(campo.Name, StringComparison.OrdinalIgnoreCase));
                if (propiedad == null)
                    continue;
                string valor = campo.Value.Type == JTokenType.Null ? null : campo.Value.ToString();
                if (propiedad.PropertyType == typeof(string))
                    propiedad.SetValue(p_reg_registro, valor);
                else if (!string.IsNullOrWhiteSpace(valor))
                    propiedad.SetValue(p_reg_registro, propiedad.PropertyType == typeof(bool) && (valor == "0" || valor == "1")
                        ? valor == "1" : Convert.ChangeType(valor, propiedad.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>Sets each JSON value that names a column of the table, by that column's name; not the keys, the stamps
        /// nor the columns excluded.</summary>
        internal static void s_asignarColumnas(registro p_reg_registro, JObject p_job_campos, string p_str_tabla, params string[] p_arr_excluidas)
        {
            string[] excluidas = { "id", "active", "uid", "eid", "id_usuario_creo", "id_usuario_modifico", "fecha_creo" };
            List<string> columnas = tablas.f_lst_columnas(p_str_tabla);
            foreach (JProperty campo in p_job_campos.Properties())
            {
                string columna = columnas.FirstOrDefault(c => c.Equals(campo.Name, StringComparison.OrdinalIgnoreCase));
                if (columna == null || excluidas.Concat(p_arr_excluidas).Contains(columna, StringComparer.OrdinalIgnoreCase) || !(campo.Value is JValue))
                    continue;
                p_reg_registro.s_asignarCampo(columna, ((JValue)campo.Value).Value);
            }
        }

        /// <summary>Inserts a new row with the JSON's values: "" when it worked, else "error|...".</summary>
        internal static string f_str_insertar(registro p_reg_registro, JObject p_job_campos, string p_str_uid, string p_str_eid)
        {
            s_asignarCampos(p_reg_registro, p_job_campos);
            if (p_job_campos["active"] != null && p_job_campos["active"].ToString() != "")
                p_reg_registro.a_bol_active = p_job_campos["active"].ToString() == "1" || p_job_campos["active"].ToString().ToLower() == "true";
            string error = p_reg_registro.f_strInsertar(p_str_uid, p_str_eid);
            return error == "" ? "" : "error|" + error;
        }

        /// <summary>Writes the JSON's values over the loaded row (and active when given): "" when it worked, else "error|...".</summary>
        internal static string f_str_actualizar(registro p_reg_registro, JObject p_job_campos)
        {
            s_asignarCampos(p_reg_registro, p_job_campos);
            string error = p_reg_registro.f_strActualizar();
            if (error == "" && p_job_campos["active"] != null && p_job_campos["active"].ToString() != "")
            {
                p_reg_registro.a_bol_active = p_job_campos["active"].ToString() == "1" || p_job_campos["active"].ToString().ToLower() == "true";
                error = p_reg_registro.f_strActivar();
            }
            return error == "" ? "" : "error|" + error;
        }
    }
}
