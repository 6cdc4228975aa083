using System;

namespace samcore.Modelos.Contratos
{
    /// <summary>One equipment of a contract whose periodic visits are projected (filled from the API request by name).</summary>
    public class ProyectarVisitaPeriodicaModelo
    {
        public string NumeroContrato { get; set; }
        public string SerialEquipo { get; set; }
        public string CodigoInventarioCatalogo { get; set; }
        /// <summary>D days, S weeks, M months, A years.</summary>
        public char TipoPeriodo { get; set; }
        public double Periodo { get; set; }
        public string NitTercero { get; set; }
        public DateTime FechaInicial { get; set; }
        /// <summary>S: a visit falling on a weekend moves to the next Monday.</summary>
        public char DiaHabil { get; set; }
        /// <summary>Day of the month (monthly or yearly periods) or name of the weekday (weekly periods).</summary>
        public string Dia { get; set; }
        public int Estrategia { get; set; }
    }
}
