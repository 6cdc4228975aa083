/*
 * Plain data classes for an asset with named attribute pairs and for a paged list of records, each
 * record carrying serial and number fields, coordinates and timestamps held as strings, a lamp
 * status text and a group. An envelope class pairs one page with a status string. The paging
 * fields sit in a base class with virtual members, which the list class inherits.
 */
using System;
using System.Collections.Generic;


using System.Web.Http;
using System.Web.Http.Results;

using samcore;
using capadatos;
using System.Web.Configuration;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Controllers.Miscelanea;
using Controllers.Seguridad;

namespace Controllers.Clientes.Sincronizacion.CiberModels
{
    public class Asset
    {
        public string assetName { get; set; }
        /// <summary>
        /// Inside this namespace, Attribute resolves to the class below rather than
        /// System.Attribute, because types in the enclosing namespace take precedence over the
        /// using System directive.
        /// </summary>
        public List<Attribute> attributes { get; set; }
    }

    public class Attribute
    {
        public string attributeName { get; set; }
        public string attributeValue { get; set; }
    }

    public class AllslcslistData
    {
        public Allslcslist data { get; set; }
        public string status { get; set; }
    }

    public class Pagination
    {
        public virtual int pageno { get; set; }
        public virtual int pagesize { get; set; }
        public virtual int totalpagecount { get; set; }
    }

    public class Allslcslist : Pagination
    {
        public List<Allslcs> allslcslist { get; set; }
    }

    public class Allslcs
    {
        public int serial_number { get; set; }
        public string slc_name { get; set; }
        public int slc_number { get; set; }
        public string address { get; set; }
        public string connected_since { get; set; }
        public string createdon { get; set; }
        public string current_lamp_status { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string uid { get; set; }
        public string slc_group { get; set; }
    }
}
