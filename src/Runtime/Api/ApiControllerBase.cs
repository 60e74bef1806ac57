/*
 * Provides the client side of the REST API: a singleton, the server base address, route constants,
 * the scene events it raises, and a request builder shared by every call. A call starts a
 * coroutine that builds its request with CreateRequestData and waits on SendWebRequest. It then
 * parses the body with SimpleJSON, checks its success flag, and raises Modal with the error text
 * or a result event. The list loaders share ListarAPI, which refills a DataManager list in place.
 * ListarAPI calls DataManager.CompletarTarea in its finally block, so each load counts against the
 * pending tasks DataManager sets before starting them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using Newtonsoft.Json;

/// <summary>
/// Configuración, rutas y eventos de ApiController, y las consultas de sucursales y categorías de servicio.
/// </summary>
public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it stays null until this component has awoken; DataManager.Start calls
    /// through it, which depends on Unity running every Awake of the loaded scene before any Start.
    /// </summary>
    public static ApiController Instance;

    /// <summary>Dirección del servidor: variable de entorno API_URL, por defecto este equipo.</summary>
    public static string DEFAULT_API => Environment.GetEnvironmentVariable("API_URL") ?? "http://localhost:5000";

    /// <summary>
    /// Relative paths; each is concatenated onto DEFAULT_API at the call site.
    /// </summary>
    public const string CONSULTA_CLIENTE = "/api/Cliente/ConsultaCliente";
    public const string DATA_EMPRESA = "/api/Cliente/DataEmpresa";
    public const string DATA_PERSONA = "/api/Cliente/DataPersona";
    public const string ALTA_CLIENTE_EMPRESA = "/api/Cliente/AltaClienteEmpresa";
    public const string ALTA_CLIENTE_PERSONA = "/api/Cliente/AltaClientePersona";
    public const string ACTUALIZAR_ESTADO_CLIENTE = "/api/Cliente/ActualizarEstadoCliente";
    public const string CONSULTAR_CREDITO_CLIENTE = "/api/Credito/ConsultarCreditoCliente";
    public const string CONSULTAR_HISTORIAL_CREDITO_CLIENTE = "/api/Credito/ConsultarHistorialCredito";
    public const string GET_CARGOS = "/api/Cargo/GetCargos";
    public const string GET_RETIROS_MES_CAJA = "/api/Retiro/GetRetirosMesCaja";
    public const string GET_CAJAS_POR_SUCURSAL = "/api/Caja/GetCajasPorSucursal";
    public const string ALTA_CAJA = "/api/Caja/AltaCaja";
    public const string GET_SUCURSALES = "/api/Sucursal/GetSucursales";
    public const string GET_TIPOS_SERVICIO = "/api/TipoServicio/GetTiposServicio";
    public const string ALTA_TIPO_SERVICIO = "/api/TipoServicio/AltaTipoServicio";

    /// <summary>
    /// The member names become the HTTP verb through ToString in CreateRequestData, so any new
    /// member must be spelled as a valid method name.
    /// </summary>
    public enum RequestType { GET, POST }

    [Header("Eventos")]
    public GameEventSO OffCargaScreen;
    public GameEventSO RespuestaDatosEmpresa;
    public GameEventSO AltaClientesExitosa;
    public GameEventSO RespuestaDatosPersona;
    public GameEventSO RespuestaActualizarEstadoCreditoCliente;
    public GameEventSO RespuestaCreditoCliente;
    public GameEventSO RespuestaHistorialCredito;
    public GameEventSO PersonaConsultadaRecibida;
    public GameEventSO ListaCargosRecibida;
    public GameEventSO RetirosMensualesRecibidos;
    public GameEventSO ListaCajasRecibida;
    public GameEventSO CajaModificacionOAltaExitoso;
    public GameEventSO ListaSucursalesRecibida;
    public GameEventSO ListaTiposServicioRecibida;
    public GameEventStringSO Modal;
    public GameEventStringSO RespuestaConsultaCliente;
    public GameEventStringSO RespuestaConsultaPersona;
    public GameEventStringSO RespuestaConsultaCargos;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Arma la petición; data es un objeto a serializar o un JSON ya escrito.
    /// </summary>
    public UnityWebRequest CreateRequestData(string route, RequestType type, object data = null)
    {
        // type.ToString() yields "GET" or "POST" as the method.
        var request = new UnityWebRequest(route, type.ToString());
        if (data != null)
        {
            // A string is sent as-is, so JSON that is already written is not serialized a second
            // time into a quoted string. Any other object goes through Newtonsoft using its
            // property names, and null properties are written as null.
            string json = data as string ?? JsonConvert.SerializeObject(data);
            // With no data there is no upload handler, so GETs carry no body.
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
        }
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        return request;
    }

    public List<RetiroResultViewModel> ConvertirJSONARetiros(JSONNode retiros)
    {
        var lista = new List<RetiroResultViewModel>();
        foreach (JSONNode r in retiros.AsArray)
        {
            // Monto is parsed with InvariantCulture, so "120000.5" gives 120000.5m even under
            // es-CL, where the comma is the decimal separator.
            lista.Add(new RetiroResultViewModel
            {
                Id = r["id"].AsInt,
                Fecha = r["fecha"],
                Monto = decimal.Parse(r["monto"], CultureInfo.InvariantCulture),
                Comentario = r["comentario"],
                CajeroNombre = r["cajeroNombre"]
            });
        }
        return lista;
    }

    public IEnumerator ListarSucursalesAPI()
    {
        // Returns the generic iterator without yielding, so callers must pass it to
        // StartCoroutine. The DataManager list is passed by reference and is cleared and refilled
        // in place.
        return ListarAPI(GET_SUCURSALES, DataManager.Instance.Sucursales, s => new Sucursal
        {
            Id = s["id"].AsInt,
            NombreSucursal = s["nombreSucursal"]
        }, ListaSucursalesRecibida);
    }

    public void ListarTiposServicio()
    {
        StartCoroutine(ListarTiposServicioAPI());
    }

    public IEnumerator ListarTiposServicioAPI()
    {
        return ListarAPI(GET_TIPOS_SERVICIO, DataManager.Instance.tiposServicios, t => new TipoServicio
        {
            Id = t["id"].AsInt,
            TipoServicioNombre = t["tipoServicioNombre"]
        }, ListaTiposServicioRecibida);
    }

    /// <summary>
    /// Coroutine de las listas de la carga inicial, como ListarCargosAPI: llena la lista, avisa y completa la tarea.
    /// </summary>
    private IEnumerator ListarAPI<T>(string ruta, List<T> lista, Func<JSONNode, T> crear, GameEventSO listaRecibida)
    {
        UnityWebRequest listaRequest = CreateRequestData(DEFAULT_API + ruta, RequestType.GET);

        yield return listaRequest.SendWebRequest();

        JSONNode ResponseData = JSON.Parse(listaRequest.downloadHandler.text);

        // Cleared before the success check, so a failed response leaves the list empty rather than
        // holding stale entries.
        lista.Clear();

        try
        {
            // A missing success flag reads as false and takes the error branch.
            if (!ResponseData["success"].AsBool)
            {
                Modal.Raise(ResponseData["error"]);
            }
            else
            {
                foreach (JSONNode elemento in ResponseData["objetoGenerico"].AsArray)
                {
                    lista.Add(crear(elemento));
                }
                // Raised only after every element has been added, so listeners see the complete
                // list.
                listaRecibida.Raise();
            }
        }
        catch (Exception e)
        {
            // Exceptions thrown by the element factory or by listeners of listaRecibida end here.
            // Note the leading space in " Error : ".
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            // Runs on success, on a server error and on a caught exception. Each run decrements
            // DataManager's counter, and DataManager raises its own OffCargaScreen when that
            // counter reaches zero.
            OffCargaScreen.Raise();
            DataManager.Instance.CompletarTarea();
        }

        listaRequest.Dispose();
    }

    public void AltaTipoServicio(AltaModificarTipoServicioViewModel tipoServicio)
    {
        StartCoroutine(AltaTipoServicioAPI(tipoServicio));
    }

    /// <summary>
    /// Crea (Id null) o renombra una categoría de servicio y vuelve a cargar las categorías.
    /// </summary>
    private IEnumerator AltaTipoServicioAPI(AltaModificarTipoServicioViewModel tipoServicio)
    {
        UnityWebRequest request = CreateRequestData(DEFAULT_API + ALTA_TIPO_SERVICIO, RequestType.POST, tipoServicio);

        yield return request.SendWebRequest();

        try
        {
            // Parsing happens inside the try here, unlike in ListarAPI, so a body that fails to
            // parse also ends in the catch.
            JSONNode ResponseData = JSON.Parse(request.downloadHandler.text);

            if (!ResponseData["success"].AsBool)
            {
                Modal.Raise(ResponseData["error"]);
            }
            else
            {
                // On success, the server's message is shown first. ListarTiposServicio then starts
                // a fresh coroutine that refills DataManager.tiposServicios and raises
                // ListaTiposServicioRecibida. That reload also calls CompletarTarea.
                Modal.Raise(ResponseData["mensaje"]);
                ListarTiposServicio();
            }
        }
        catch (Exception e)
        {
            Modal.Raise(" Error : " + e.Message);
        }

        request.Dispose();
    }
}
