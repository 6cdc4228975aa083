// Namespaces the utility files import and use nothing from (SOAP proxies and parameter models of the full product).
namespace Controllers.Parametros { }
namespace Controllers.Parametros.ConsumoServicios { }
namespace Controllers.Parametros.OCS { }
namespace BRIVINEX.SAMM_logica { }
namespace BRIVINEX.SAMM_seguridad { }
