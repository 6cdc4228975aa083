using System;
using System.Data;
using System.Linq;
using capadatos.samm_datos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>The service checklists (cat_pruebaCheckList, their items in mob_plantillaListaChequeo) and the start checklist the technician fills.</summary>
    public interface IServicios
    {
        JArray f_jar_listaChequeoInicio();
        string f_str_guardarListaChequeoInicio(JObject p_job_request);
        JArray f_jar_obtenerListasChequeo();
    }

    public static class FServicios
    {
        public static IServicios getServicios(string p_str_eid, string p_str_uid, int p_int_idUsuario)
        {
            return new Servicios(p_str_eid, p_str_uid, p_int_idUsuario);
        }
    }

    public class Servicios : IServicios
    {
        private readonly string m_str_eid;
        private readonly string m_str_uid;
        private readonly int m_int_idUsuario;

        public Servicios(string p_str_eid, string p_str_uid, int p_int_idUsuario)
        {
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
            m_int_idUsuario = p_int_idUsuario;
        }

        private static JArray f_jar_items(int p_int_idLista)
        {
            DataTable items = tablas.f_dtt_ejecutarParametros("select a.id, a.atributo, a.id_tipoAtributo, a.esObligatorio, p.id_pruebaCheckList id_lista, p.orden "
                + "from mob_plantillaListaChequeo p join cat_atributo a on a.id = p.id_atributo where p.id_pruebaCheckList = @p0 and p.active = 1 order by p.orden, p.id", p_int_idLista);
            var jar = JArray.Parse(JsonConvert.SerializeObject(items));
            foreach (JObject item in jar)
                item["opciones"] = JArray.Parse(JsonConvert.SerializeObject(tablas.f_dtt_ejecutarParametros(
                    "select id, opcionAtributo from equ_opcionAtributo where id_atributo = @p0 and active = 1 order by id", (int)item["id"])));
            return jar;
        }

        private static DataRow f_dtr_listaInicio()
        {
            DataTable lista = tablas.f_dtt_ejecutarParametros("select id, pruebaCheckList from cat_pruebaCheckList where esInicio = 1 and active = 1 order by id");
            return lista.Rows.Count > 0 ? lista.Rows[0] : null;
        }

        /// <summary>The items of the start checklist (the active cat_pruebaCheckList marked esInicio), each with its options.</summary>
        public JArray f_jar_listaChequeoInicio()
        {
            DataRow lista = f_dtr_listaInicio();
            if (lista == null)
                throw new Exception("error|No existe una lista de chequeo de inicio");
            return f_jar_items(Convert.ToInt32(lista["id"]));
        }

        /// <summary>
        /// Saves the technician's answers {checkList:[{id, texto, seleccionados[]}]} to the start checklist as equ_equipoAtributo rows
        /// (one per option chosen); every required item needs a text or an option. "" when it worked, else the reason.
        /// </summary>
        public string f_str_guardarListaChequeoInicio(JObject p_job_request)
        {
            DataRow lista = f_dtr_listaInicio();
            if (lista == null)
                return "No existe una lista de chequeo de inicio";
            int idLista = Convert.ToInt32(lista["id"]);
            JArray respuestas = p_job_request["checkList"] as JArray;
            if (respuestas == null)
                return "Se requiere el campo checkList";
            JArray items = f_jar_items(idLista);
            foreach (JObject item in items.Where(i => (bool)i["esObligatorio"]))
            {
                var r = respuestas.OfType<JObject>().FirstOrDefault(x => (string)x["id"] == (string)item["id"]);
                if (r == null || (string.IsNullOrEmpty((string)r["texto"]) && !((r["seleccionados"] as JArray)?.Count > 0)))
                    return "Es requerido el atributo " + item["atributo"] + " con id = " + item["id"];
            }
            JObject ajeno = respuestas.OfType<JObject>().FirstOrDefault(r => !items.Any(i => (string)i["id"] == (string)r["id"]));
            if (ajeno != null)
                return "El atributo " + ajeno["id"] + " no pertenece a la lista " + lista["pruebaCheckList"];
            DateTime fecha = DateTime.Now;
            foreach (JObject r in respuestas)
            {
                JArray seleccionados = r["seleccionados"] as JArray ?? new JArray(0);
                if (seleccionados.Count == 0)
                    seleccionados.Add(0);
                foreach (JToken opcion in seleccionados)
                {
                    string error = new equ_equipoAtributo(m_int_idUsuario)
                    {
                        a_int_id_atributo = (int)r["id"],
                        a_int_id_pruebaCheckList = idLista,
                        a_int_id_equipo = (int?)p_job_request["id_equipo"] ?? 0,
                        a_str_equipoAtributo = (string)r["texto"] ?? "",
                        a_int_id_opcionAtributo = (int)opcion,
                        a_dat_fecha_ff = fecha,
                    }.f_strInsertar(m_str_uid, m_str_eid);
                    if (error != "")
                        return error;
                }
            }
            return "";
        }

        /// <summary>Every active checklist with its items: [{id, pruebaCheckList, esInicio, atributos:[…]}].</summary>
        public JArray f_jar_obtenerListasChequeo()
        {
            var listas = JArray.Parse(JsonConvert.SerializeObject(tablas.f_dtt_ejecutarParametros("select id, pruebaCheckList, pruebaCheckList_codigo, esInicio from cat_pruebaCheckList where active = 1 order by id")));
            foreach (JObject lista in listas)
                lista["atributos"] = f_jar_items((int)lista["id"]);
            return listas;
        }
    }
}
