/*
 * Records, for one requested item, the contract number, equipment serial, result text,
 * contract-equipment id and the visit dates the projection produced. Visitas starts empty, not
 * null.
 */
using System;
using System.Collections.Generic;

namespace samcore.Modelos.Contratos
{
    /// <summary>What the projection did for one request item.</summary>
    public class LogProyeccionVisitaModelo
    {
        public string NumeroContrato { get; set; }
        public string SerialEquipo { get; set; }
        public string Resultado { get; set; }
        public int IdContratoEquipo { get; set; }
        public List<DateTime> Visitas { get; set; } = new List<DateTime>();
    }
}
