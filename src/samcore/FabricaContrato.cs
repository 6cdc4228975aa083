/*
 * Turns requests for periodic visits into stored fixed visits per contract and equipment.
 * FabricaContrato hands out a ProyeccionContrato bound to an eid, uid and user id. Its
 * f_proyectarVisitasPeriodicas walks the requests, and for each one f_str_proyectar checks the
 * contract, equipment, catalogue and period. It then saves the period settings on the
 * cnt_contratoEquipo row, clears open future visits and inserts new ones whose dates come from
 * f_dat_visita. Every outcome is written to the request's log entry as a "status|message" text, so
 * one bad request never stops the others.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using capadatos.samm_datos;
using samcore.Modelos.Contratos;

namespace samcore
{
    public interface IProyeccionContrato
    {
        Task<IEnumerable<LogProyeccionVisitaModelo>> f_proyectarVisitasPeriodicas(List<ProyectarVisitaPeriodicaModelo> p_lst_visitas);
    }

    public static class FabricaContrato
    {
        /// <summary>
        /// The returned projector keeps these three values for every insert and update it makes and
        /// holds no other state.
        /// </summary>
        public static IProyeccionContrato GetContrato(string p_str_eid, string p_str_uid, int p_int_idUsuario)
        {
            return new ProyeccionContrato(p_str_eid, p_str_uid, p_int_idUsuario);
        }
    }

    /// <summary>
    /// Projects the fixed visits (cnt_visitaFija) of each equipment of a contract: from the first date, one every
    /// period, up to the contract's end (a year when it has none). Visits from that date on that have no OT yet are
    /// replaced; a date whose visit has an OT keeps that one.
    /// </summary>
    public class ProyeccionContrato : IProyeccionContrato
    {
        private readonly string m_str_eid;
        private readonly string m_str_uid;
        private readonly int m_int_idUsuario;

        public ProyeccionContrato(string p_str_eid, string p_str_uid, int p_int_idUsuario)
        {
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
            m_int_idUsuario = p_int_idUsuario;
        }

        public Task<IEnumerable<LogProyeccionVisitaModelo>> f_proyectarVisitasPeriodicas(List<ProyectarVisitaPeriodicaModelo> p_lst_visitas)
        {
            var log = new List<LogProyeccionVisitaModelo>();
            // A null list yields an empty log rather than an exception, and each request gets
            // exactly one log entry, in input order.
            foreach (var item in p_lst_visitas ?? new List<ProyectarVisitaPeriodicaModelo>())
            {
                var registro = new LogProyeccionVisitaModelo { NumeroContrato = item.NumeroContrato, SerialEquipo = item.SerialEquipo };
                try
                {
                    registro.Resultado = f_str_proyectar(item, registro);
                }
                catch (Exception ex)
                {
                    // Any exception, from the database or from a value that does not convert, is
                    // caught here so the remaining requests still run. Inserts already made for
                    // this request stay in place.
                    registro.Resultado = "error|" + ex.Message;
                }
                log.Add(registro);
            }
            // All work runs synchronously, so the Task is already completed when it is returned.
            return Task.FromResult<IEnumerable<LogProyeccionVisitaModelo>>(log);
        }

        /// <summary>
        /// Returns "ok|", "noexist|", "schema|" or "error|" followed by a message, and fills
        /// p_log's id and visit dates as it goes. All lookups and the period check run before
        /// anything is written, so a rejected request changes nothing.
        /// </summary>
        private string f_str_proyectar(ProyectarVisitaPeriodicaModelo p_mod_visita, LogProyeccionVisitaModelo p_log)
        {
            DataTable contrato = tablas.f_dtt_ejecutarParametros("select id, fechaFin_ff from cnt_contrato where contrato = @p0 and active = 1", p_mod_visita.NumeroContrato ?? "");
            if (contrato.Rows.Count == 0)
                return "noexist|No existe el contrato " + p_mod_visita.NumeroContrato;
            DataTable equipo = tablas.f_dtt_ejecutarParametros("select id from equ_equipo where equipo_serial = @p0", p_mod_visita.SerialEquipo ?? "");
            if (equipo.Rows.Count == 0)
                return "noexist|No existe el equipo " + p_mod_visita.SerialEquipo;
            int idCatalogo = 0;
            // The catalogue is optional: an empty code leaves idCatalogo at 0, and an existing
            // contract-equipment row then keeps the catalogue it has.
            if (!string.IsNullOrEmpty(p_mod_visita.CodigoInventarioCatalogo))
            {
                DataTable catalogo = tablas.f_dtt_ejecutarParametros("select id from cat_catalogo where codigoInventario = @p0", p_mod_visita.CodigoInventarioCatalogo);
                if (catalogo.Rows.Count == 0)
                    return "noexist|No existe el catalogo " + p_mod_visita.CodigoInventarioCatalogo;
                idCatalogo = Convert.ToInt32(catalogo.Rows[0][0]);
            }
            char tipo = char.ToUpperInvariant(p_mod_visita.TipoPeriodo);
            // D counts days, S weeks, M months and A years. Only D may take a fractional period:
            // 1.5 with S is rejected, while 1.5 with D gives visits 36 hours apart.
            if ("DSMA".IndexOf(tipo) < 0 || p_mod_visita.Periodo <= 0 || (tipo != 'D' && p_mod_visita.Periodo != Math.Floor(p_mod_visita.Periodo)))
                return "schema|El periodo debe ser mayor que cero y de tipo D, S, M o A (entero en S, M y A)";

            int idContrato = Convert.ToInt32(contrato.Rows[0]["id"]);
            int idEquipo = Convert.ToInt32(equipo.Rows[0]["id"]);
            // Without an end date the projection runs one year. A start on day 10 of month m with
            // period 2 of type M gives seven visits, months m, m+2 … m+12, because a date equal to
            // the end still counts.
            DateTime fin = contrato.Rows[0]["fechaFin_ff"] == DBNull.Value ? p_mod_visita.FechaInicial.AddYears(1) : Convert.ToDateTime(contrato.Rows[0]["fechaFin_ff"]);

            DataTable existente = tablas.f_dtt_ejecutarParametros("select id from cnt_contratoEquipo where id_contrato = @p0 and id_equipo = @p1 and active = 1", idContrato, idEquipo);
            // An active row for this contract and equipment is reused and updated, so repeating a
            // request rewrites its settings instead of adding a second row.
            var contratoEquipo = existente.Rows.Count > 0 ? new cnt_contratoEquipo(Convert.ToInt32(existente.Rows[0][0]), m_int_idUsuario) : new cnt_contratoEquipo(m_int_idUsuario);
            contratoEquipo.a_int_id_contrato = idContrato;
            contratoEquipo.a_int_id_equipo = idEquipo;
            if (idCatalogo > 0)
                contratoEquipo.a_int_id_catalogo = idCatalogo;
            contratoEquipo.a_str_tipoPeriodo = tipo.ToString();
            contratoEquipo.a_dbl_periodo = p_mod_visita.Periodo;
            // '\0' means no working-day rule was given, and it is stored as null.
            contratoEquipo.a_str_diaHabil = p_mod_visita.DiaHabil == '\0' ? null : p_mod_visita.DiaHabil.ToString();
            contratoEquipo.a_str_dia = p_mod_visita.Dia;
            contratoEquipo.a_int_estrategia = p_mod_visita.Estrategia;
            // The id is 0 only for a new row, which is inserted with the uid and eid. Both calls
            // return "" on success.
            string error = contratoEquipo.a_int_id > 0 ? contratoEquipo.f_strActualizar() : contratoEquipo.f_strInsertar(m_str_uid, m_str_eid);
            if (error != "")
                return "error|" + error;
            p_log.IdContratoEquipo = contratoEquipo.a_int_id;

            // Open visits (with no OT) from the first date's day onward are deactivated, so
            // rerunning the projection does not duplicate them. Earlier visits and visits with an
            // OT are left alone.
            tablas.f_lng_ejecutarNoConsulta("update cnt_visitaFija set active = 0, id_usuario_modifico = @p2 where id_contratoEquipo = @p0 and fecha_ff >= @p1 and [id_documento.ot] = 0 and active = 1",
                contratoEquipo.a_int_id, p_mod_visita.FechaInicial.Date, m_int_idUsuario);
            // the dates that keep their visit with an OT are not projected again
            var conOT = new HashSet<DateTime>(tablas.f_dtt_ejecutarParametros("select fecha_ff from cnt_visitaFija where id_contratoEquipo = @p0 and [id_documento.ot] <> 0 and fecha_ff is not null and active = 1",
                contratoEquipo.a_int_id).Rows.Cast<DataRow>().Select(r => Convert.ToDateTime(r[0]).Date));
            // n counts periods from the first date. The loop ends at the first date past fin, so a
            // fin before the first visit inserts nothing.
            for (int n = 0; ; n++)
            {
                DateTime fecha = f_dat_visita(p_mod_visita, tipo, n);
                if (fecha > fin)
                    break;
                // The series still advances past a skipped date, so the later visits keep their
                // place.
                if (conOT.Contains(fecha.Date))
                    continue;
                var visita = new cnt_visitaFija(m_int_idUsuario) { a_int_id_contratoEquipo = contratoEquipo.a_int_id, a_dat_fecha_ff = fecha, a_int_id_documento_ot = 0 };
                error = visita.f_strInsertar(m_str_uid, m_str_eid);
                // A failed insert stops the request, and visits inserted before it stay and remain
                // listed in p_log.
                if (error != "")
                    return "error|" + error;
                p_log.Visitas.Add(fecha);
            }
            return "ok|" + p_log.Visitas.Count + " visitas proyectadas";
        }

        /// <summary>The n-th visit: counted from the first date (so month ends do not drift), on the day asked, moved off weekends when only working days count.</summary>
        private static DateTime f_dat_visita(ProyectarVisitaPeriodicaModelo p_mod_visita, char p_chr_tipo, int n)
        {
            DateTime inicio = p_mod_visita.FechaInicial.Date;
            DateTime fecha;
            int dia;
            switch (p_chr_tipo)
            {
                // Periodo is a double, so a fractional D period yields times within the day. The
                // OT check in the caller compares dates only.
                case 'D': fecha = inicio.AddDays(p_mod_visita.Periodo * n); break;
                case 'S': fecha = inicio.AddDays(7 * p_mod_visita.Periodo * n); break;
                // Each visit is computed from the start rather than from the previous visit. With
                // M and period 1 from day 31, visit 1 falls on day 28 or 29 of February and visit
                // 2 on day 31 of March again.
                case 'M': fecha = inicio.AddMonths((int)p_mod_visita.Periodo * n); break;
                default: fecha = inicio.AddYears((int)p_mod_visita.Periodo * n); break;
            }
            // With M or A, a numeric Dia moves the date to that day of the resulting month, capped
            // at the month's last day: Dia 31 gives day 30 in April. A Dia that is not a positive
            // number is ignored.
            if ((p_chr_tipo == 'M' || p_chr_tipo == 'A') && int.TryParse(p_mod_visita.Dia, out dia) && dia > 0)
                fecha = new DateTime(fecha.Year, fecha.Month, Math.Min(dia, DateTime.DaysInMonth(fecha.Year, fecha.Month)));
            else if (p_chr_tipo == 'S' && !string.IsNullOrEmpty(p_mod_visita.Dia))
            {
                // These are Spanish day names with accents removed, Sunday first, so the index
                // matches DayOfWeek. "miércoles" and "Miercoles" both match.
                var nombres = CultureInfo.GetCultureInfo("es").DateTimeFormat.DayNames.Select(d => f_str_sinTildes(d)).ToList();
                int semana = nombres.IndexOf(f_str_sinTildes(p_mod_visita.Dia));
                // With S, the date moves forward 0 to 6 days to the named weekday. A Monday date
                // with Dia miercoles moves (3 − 1 + 7) % 7 = 2 days later. An unknown name leaves
                // the date as it is.
                if (semana >= 0)
                    fecha = fecha.AddDays((semana - (int)fecha.DayOfWeek + 7) % 7);
            }
            // Only 'S', in either case, turns on the working-day rule. Saturday and Sunday both
            // move to the following Monday after any Dia adjustment, and this moved date is what
            // the caller compares with the contract end.
            if (char.ToUpperInvariant(p_mod_visita.DiaHabil) == 'S')
            {
                if (fecha.DayOfWeek == DayOfWeek.Saturday) fecha = fecha.AddDays(2);
                else if (fecha.DayOfWeek == DayOfWeek.Sunday) fecha = fecha.AddDays(1);
            }
            return fecha;
        }

        private static string f_str_sinTildes(string p_str_texto)
        {
            // Trims and lowercases the text, splits accented letters into a base letter plus a
            // mark (FormD), then drops the marks, so "Sábado" becomes "sabado".
            return new string(p_str_texto.Trim().ToLowerInvariant().Normalize(System.Text.NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
        }
    }
}
