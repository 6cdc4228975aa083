/*
 * Serves a technician's work: the tray of open requests and work orders, checklists for work
 * orders, equipment and the start list, and saving answers to the start list. FServicios builds a
 * Servicios for one caller. The caller's user id filters the queries and is set on saved rows,
 * while eid and uid go to each insert. Every read is a parameterised query through
 * tablas.f_dtt_ejecutarParametros, and the JSON results are serialised DataTables. f_jar_items and
 * f_dtr_listaInicio are shared by the start-list read, its save and the list of all checklists.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq;
using System;
using System.Data;
using capadatos.samm_datos;

namespace samcore
{
    /// <summary>The technicians' services, for the caller (eid, uid, idUsuario) they are made for.</summary>
    public static class FServicios
    {
        /// <summary>
        /// Each call returns a new Servicios holding the three values; nothing is cached between
        /// callers.
        /// </summary>
        public static IServicios getServicios(string eid, string uid, int idUsuario) { return new Servicios(eid, uid, idUsuario); }
    }

    public interface IServicios
    {
        /// <summary>The open requests and work orders the user is responsible for or created, each with the user's next visit
        /// not yet reported (id_programacion, 0 when there is none).</summary>
        DataTable bandejaServicios();
        /// <summary>The checklist of a work order: its subtype's attributes (tipo 9 = value list) with the values recorded.</summary>
        DataTable listaChequeo(int idOT);
        /// <summary>The checklist of an equipment: the attributes of its catalogue that are not variables, with their current value.</summary>
        Newtonsoft.Json.Linq.JArray f_jar_obtenerListaChequeoXEquipo(int p_int_idEquipo);
        JArray f_jar_listaChequeoInicio();
        string f_str_guardarListaChequeoInicio(JObject p_job_request);
        JArray f_jar_obtenerListasChequeo();
    }

    public class Servicios : IServicios
    {
        /// <summary>
        /// eid and uid are only passed on to f_strInsertar; the user id both selects whose
        /// documents and visits are read and becomes the author of each saved answer row.
        /// </summary>
        private readonly string m_str_eid;
        private readonly string m_str_uid;
        private readonly int m_int_idUsuario;

        public Servicios(string p_str_eid, string p_str_uid, int p_int_idUsuario)
        {
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
            m_int_idUsuario = p_int_idUsuario;
        }

        public DataTable bandejaServicios()
        {
            // @p0 is used three times: for the visit subquery, the responsible user and the
            // creator. A document with a responsible user is shown only to that user, and the
            // creator sees it only while no one is responsible. The state test also keeps
            // documents that have no state row (e.id null). Of the user's unreported visits, the
            // one with the earliest desde_fh is chosen, and id breaks ties.
            return tablas.f_dtt_ejecutarParametros("select d.id, " + DocumentoServicio.m_str_docSAMM + " as documento_samm,"
                + " concat(d.prefijo, '-', d.documento_numero) as documento, d.documento_codigo, t.tipoDocumento_codigo as tipodocumento, s.subtipoDocumento_codigo as subtipodocumento,"
                + " e.estadoTipoDocumento_codigo as estadotipodocumento, e.estadoTipoDocumento as estado, d.fecha_fh, d.motivoServicio,"
                + " coalesce((select p.id from ort_programacion p where p.[id_documento.ot] = d.id and p.id_usuario = @p0 and coalesce(p.id_reportetecnico, 0) = 0 and p.active = 1"
                + " order by p.desde_fh, p.id limit 1), 0) as id_programacion"
                + DocumentoServicio.m_str_joins + "where d.active = 1 and s.id_tipoDocumento in (@p1, @p2) and (e.esFinal = 0 or e.id is null)"
                + " and (d.id_usuario_responsable = @p0 or (d.id_usuario_responsable is null and d.id_usuario_creo = @p0)) order by d.fecha_fh, d.id",
                m_int_idUsuario, (int)enu_tipoDocumento.solicitud, (int)enu_tipoDocumento.ot);
        }

        public DataTable listaChequeo(int idOT)
        {
            // When several active values exist for an attribute, max picks one; with none, valor
            // is ''. Attributes come in the subtype's orden, then by id.
            return tablas.f_dtt_ejecutarParametros("select a.id, a.atributo, a.atributo_codigo, a.tipo, sa.orden, sa.obligatorio,"
                + " ifnull((select max(da.valor) from doc_documentoAtributo da where da.id_documento = d.id and da.id_atributo = a.id and da.active = 1), '') as valor"
                + " from doc_documento_ot d join doc_subtipoDocumento_atributo sa on sa.id_subtipoDocumento = d.id_subtipoDocumento and sa.active = 1"
                + " join cat_atributo a on a.id = sa.id_atributo and a.active = 1 where d.id = @p0 order by sa.orden, a.id", idOT);
        }

        public Newtonsoft.Json.Linq.JArray f_jar_obtenerListaChequeoXEquipo(int p_int_idEquipo)
        {
            // Checks the equipment exists first, so a missing id raises a noexist| error rather
            // than returning an empty array.
            if (tablas.f_dtt_ejecutarParametros("select id from equ_equipo where id = @p0", p_int_idEquipo).Rows.Count == 0)
                throw new System.ApplicationException("noexist|No existe el equipo " + p_int_idEquipo);
            // valorActual is the newest active value by id, or null when the attribute was never
            // recorded; attributes marked esVariable are left out.
            return Newtonsoft.Json.Linq.JArray.FromObject(tablas.f_dtt_ejecutarParametros(
                "select a.id, a.atributo item, a.tipo, a.esObligatorio obligatorio, "
                + "(select x.equipoAtributo from equ_equipoAtributo x where x.id_equipo = e.id and x.id_atributo = a.id and x.active = 1 order by x.id desc limit 1) valorActual "
                + "from equ_equipo e join cat_catalogo_atributo ca on ca.id_catalogo = e.id_catalogo_equipo and ca.active = 1 "
                + "join cat_atributo a on a.id = ca.id_atributo and a.active = 1 and a.esVariable = 0 where e.id = @p0 order by ca.orden, a.id", p_int_idEquipo));
        }

        private static JArray f_jar_items(int p_int_idLista)
        {
            // Only the template row must be active here; the attribute itself is not filtered on
            // active.
            DataTable items = tablas.f_dtt_ejecutarParametros("select a.id, a.atributo, a.id_tipoAtributo, a.esObligatorio, p.id_pruebaCheckList id_lista, p.orden "
                + "from mob_plantillaListaChequeo p join cat_atributo a on a.id = p.id_atributo where p.id_pruebaCheckList = @p0 and p.active = 1 order by p.orden, p.id", p_int_idLista);
            var jar = JArray.Parse(JsonConvert.SerializeObject(items));
            // Runs one extra query per item to attach its active options in id order; an item
            // without options gets an empty opciones array.
            foreach (JObject item in jar)
                item["opciones"] = JArray.Parse(JsonConvert.SerializeObject(tablas.f_dtt_ejecutarParametros(
                    "select id, opcionAtributo from equ_opcionAtributo where id_atributo = @p0 and active = 1 order by id", (int)item["id"])));
            return jar;
        }

        private static DataRow f_dtr_listaInicio()
        {
            DataTable lista = tablas.f_dtt_ejecutarParametros("select id, pruebaCheckList from cat_pruebaCheckList where esInicio = 1 and active = 1 order by id");
            // When several active lists are marked esInicio, the one with the lowest id is used;
            // null means none.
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
            // A missing or non-array checkList yields a message instead of an exception.
            JArray respuestas = p_job_request["checkList"] as JArray;
            if (respuestas == null)
                return "Se requiere el campo checkList";
            JArray items = f_jar_items(idLista);
            // Validation runs in full before any insert, so a rejected request writes nothing. Ids
            // are compared as strings, so an answer id sent as "7" matches item 7. An answer
            // counts when it has non-empty texto or at least one seleccionados entry.
            foreach (JObject item in items.Where(i => (bool)i["esObligatorio"]))
            {
                var r = respuestas.OfType<JObject>().FirstOrDefault(x => (string)x["id"] == (string)item["id"]);
                if (r == null || (string.IsNullOrEmpty((string)r["texto"]) && !((r["seleccionados"] as JArray)?.Count > 0)))
                    return "Es requerido el atributo " + item["atributo"] + " con id = " + item["id"];
            }
            // Any answer whose id is not an item of the start list rejects the whole request.
            JObject ajeno = respuestas.OfType<JObject>().FirstOrDefault(r => !items.Any(i => (string)i["id"] == (string)r["id"]));
            if (ajeno != null)
                return "El atributo " + ajeno["id"] + " no pertenece a la lista " + lista["pruebaCheckList"];
            // Taken once, so every row of one save shares the same fecha_ff.
            DateTime fecha = DateTime.Now;
            foreach (JObject r in respuestas)
            {
                // One row is written per chosen option, and each row repeats the answer's texto.
                // An answer with no options still gets one row, with option 0. Example: {id:7,
                // texto:"ok", seleccionados:[3,5]} gives two rows with options 3 and 5; {id:8,
                // texto:"x"} gives one row with option 0. id_equipo is 0 when the request omits
                // it.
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
                    // Stops at the first failed insert and returns its message.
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
            // Each list is filled through f_jar_items, which means one items query and one options
            // query per item for every list.
            foreach (JObject lista in listas)
                lista["atributos"] = f_jar_items((int)lista["id"]);
            return listas;
        }
    }
}
