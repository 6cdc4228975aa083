/*
 * Declares operations on equipment and OTs. It covers user info and searching equipment or OTs by
 * request. By id string, it reads an equipment's header, basic data, components, maintenance plan,
 * services and solicitudes. It lists service types, departments, OT and solicitud catalogues,
 * attributes, activities and clients. It creates, reopens and approves OTs, creates solicitudes
 * and inactivates equipment.
 */
using Newtonsoft.Json.Linq;

namespace Controllers.Servicios.Asisb
{
    public interface IIngresoCall
    {
        string f_str_infoUsuario();
        string f_str_buscarEquipo(string p_str_request);
        string f_str_buscarOT(string p_str_request);
        string f_str_obtenerCabeceraEquipo(string p_str_id);
        string f_str_obtenerInfoBasica(string p_str_id);
        string f_str_obtenerInfoComponente(string p_str_id);
        string f_str_obtenerInfoPlanMtto(string p_str_id);
        string f_str_obtenerInfoServicios(string p_str_id);
        string f_str_obtenerInfoSolicitudes(string p_str_id);
        string f_str_obtenerTiposServicio();
        /// <summary>
        /// This overload narrows the service types to one tercero; the overload above takes no
        /// filter.
        /// </summary>
        string f_str_obtenerTiposServicio(int id_tercero);
        string f_str_obtenerDepartamento();
        string f_str_obtenerCatalogosOT(int p_int_idTipoServicio, int p_int_idTercero);
        string f_str_obtenerCatalogosSOL();
        string f_str_obtenerAtributosOT(string p_str_idEquipo, string p_str_codOpcionAtributo);
        string f_str_obteneOpcionAtributosDpt(string p_str_idEquipo, string p_str_codOpcionAtributo);
        string f_str_obtenerActividades();
        string f_str_obtenerClientes();
        string f_str_obtenerCasoSELVIRO(string p_str_idOT);
        string f_str_obtenerDetalleCamposOT();
        /// <summary>
        /// Unlike its neighbours, returns a JArray rather than a serialised string.
        /// </summary>
        JArray f_jar_obtenerSistemasXEquipo(int p_int_idEquipo);
        string f_str_crearOT(string p_str_request);
        string f_str_reaperturaOT(string t_str_request);
        string f_str_crearSOL(string p_str_request);
        string f_str_aprobarOT(string p_str_request);
        string f_str_inactivarEquipo(string p_str_idEquipo);
    }
}
