/*
 * Data shape for one place: its integer id, name, address, coordinates held as strings, a uid and
 * the list of Asset objects at it.
 */
using System.Collections.Generic;

namespace Controllers.Clientes.Sincronizacion.CiberModels
{
    public class AssetDetail
    {
        public int slcid { get; set; }
        public string slcName { get; set; }
        public string address { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string uid { get; set; }
        public List<Asset> assets { get; set; }
    }

}
