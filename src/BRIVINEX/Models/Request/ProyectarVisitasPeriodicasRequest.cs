/*
 * Request body for projecting periodic visits of a contract's equipment: period type and length,
 * third party, start date, business-day flag, day and a strategy number.
 */
using System;
using System.CodeDom.Compiler;
using System.Web.Compilation;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace BRIVINEX.Models.Request
{
    public class ProyectarVisitasPeriodicasRequest
    {
        public string NumeroContrato { get; set; }

        public string SerialEquipo { get; set; }

        public string CodigoInventarioCatalogo { get; set; }

        public char TipoPeriodo { get; set; }

        public double Periodo { get; set; }

        public string NitTercero { get; set; }

        /// <summary>
        /// When omitted, the non-nullable FechaInicial stays DateTime.MinValue and the char fields
        /// stay '\0'.
        /// </summary>
        public DateTime FechaInicial { get; set; }

        public char DiaHabil { get; set; }

        public string Dia { get; set; }

        public int Estrategia { get; set; }
        
        
    }
}
