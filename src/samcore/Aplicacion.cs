using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Resources;
using capadatos.samm_datos;
using samcore.Modelos.Utilitario;

namespace samcore
{
    /// <summary>Application-wide values: general parameters (gen_parametroGeneral rows) and the resource texts (samcore/Recursos/*.resx).</summary>
    public static class Aplicacion
    {
        /// <summary>The value of a general parameter of a module (gen_parametroGeneral, as samm_logica reads it); "" when it is not set.</summary>
        public static string f_str_parametroGeneral(string p_str_nombre, string p_str_modulo, string p_str_eid)
        {
            DataTable dtt = tablas.f_dtt_ejecutarParametros(
                "select valor from gen_parametroGeneral where parametroGeneral = @p0 and modulo = @p1 order by id", p_str_nombre, p_str_modulo);
            return dtt.Rows.Count == 0 ? "" : dtt.Rows[0]["valor"].ToString();
        }

        private static ResourceManager f_rm_archivo(string p_str_archivo)
        {
            var rm = new ResourceManager("samcore.Recursos." + p_str_archivo, typeof(Aplicacion).Assembly);
            if (rm.GetResourceSet(CultureInfo.InvariantCulture, true, false) == null)
                throw new ArgumentException("error|No existe el archivo de recursos " + p_str_archivo);
            return rm;
        }

        /// <summary>The text of one key of a resource file.</summary>
        public static string f_str_textoRecurso(string p_str_archivo, string p_str_key)
        {
            string texto = f_rm_archivo(p_str_archivo).GetString(p_str_key, CultureInfo.InvariantCulture);
            if (texto == null)
                throw new ArgumentException("error|No existe el recurso " + p_str_key + " en " + p_str_archivo);
            return texto;
        }

        /// <summary>Every key and text of a resource file, by key.</summary>
        public static IEnumerable<Recurso> f_ien_obtenerTextosRecursoXArchivo(string p_str_archivo)
        {
            return f_rm_archivo(p_str_archivo).GetResourceSet(CultureInfo.InvariantCulture, true, false).Cast<DictionaryEntry>()
                .Select(e => new Recurso { m_str_key = e.Key.ToString(), m_str_valor = Convert.ToString(e.Value) })
                .OrderBy(r => r.m_str_key, StringComparer.Ordinal).ToList();
        }
    }
}
