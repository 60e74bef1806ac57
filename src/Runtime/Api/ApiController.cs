/*
 * Queries and updates clients, companies, people, credits, credit history, job positions and cash
 * registers on the remote API through Unity coroutines. Each public void method only starts its
 * matching coroutine. Each coroutine posts to or gets from a route built as DEFAULT_API plus a
 * path, waits for the response, and parses the body with SimpleJSON. A response is accepted only
 * when its "success" flag is true; the "objetoGenerico" payload is then mapped into model objects
 * and stored on DataManager before the result events fire. Failures are shown through Modal or the
 * response events, usually after OffCargaScreen is raised to hide the loading screen, and every
 * request is disposed at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using UnityEngine;



using UnityEngine.Networking;
using SimpleJSON;
using Newtonsoft.Json;

/// <summary>
/// Clase que maneja todas las comunicaciones con el servidor API utilizando Coroutines para operaciones asíncronas.
/// </summary>
public partial class ApiController : MonoBehaviour
{
    #region Conection
    /// <summary>
    /// Looks up a client by RUT and stores the result in DataManager.Instance.clienteConsultado. A
    /// server-side error is passed to RespuestaConsultaCliente, a mapping error is passed there too
    /// as "Error " plus its message, and a parse failure goes to Modal.
    /// </summary>
    public IEnumerator ConsultarClienteAPI(string _rut)
    {

        string route = DEFAULT_API + CONSULTA_CLIENTE;
        var credencialesCliente = new CredencialesCliente
        {
            rut = _rut
        };

        UnityWebRequest ClientesRequest = CreateRequestData(route, ApiController.RequestType.POST, credencialesCliente);
        // The coroutine is suspended here until the request completes, so everything below runs on
        // a later frame.
        yield return ClientesRequest.SendWebRequest();

        var jsonString = ClientesRequest.downloadHandler.text;

        // The previous result is cleared before parsing, so listeners never read a stale client
        // after a failed or rejected lookup.
        DataManager.Instance.clienteConsultado = null;

        try
        {
            // If the body parses to something that is not a JSON object, this cast throws and the
            // outer catch reports it through Modal.
            JSONObject JSObject = (JSONObject)JSON.Parse(jsonString);

            // In SimpleJSON a missing "success" key reads as false, so an unexpected body takes
            // this error branch.
            if (!JSObject["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(JSObject["error"]);
            }
            else
            {
                try
                {
                    // Parsear el cliente
                    var clienteConsultado = new Cliente
                    {
                        id = JSObject["objetoGenerico"]["id"],
                        id_rut = JSObject["objetoGenerico"]["id_rut"],
                        nombre = JSObject["objetoGenerico"]["nombre"],
                        fecha_alta = JSObject["objetoGenerico"]["fecha_alta"],
                        fecha_baja = (DateTime?)JSObject["objetoGenerico"]["fecha_baja"],
                        estado = JSObject["objetoGenerico"]["estado"].AsBool,
                        posee_credito = JSObject["objetoGenerico"]["posee_credito"].AsBool,
                        id_credito = JSObject["objetoGenerico"]["id_credito"],
                        id_tipoCliente = JSObject["objetoGenerico"]["id_tipoCliente"],
                        email = JSObject["objetoGenerico"]["email"],
                        telefono_principal = JSObject["objetoGenerico"]["telefono_principal"],
                        id_direccion = JSObject["objetoGenerico"]["id_direccion"],
                        id_contacto = JSObject["objetoGenerico"]["id_contacto"]
                    };


                    // The client is stored before the events are raised, so handlers of
                    // RespuestaConsultaCliente can already read it from DataManager.
                    DataManager.Instance.clienteConsultado = clienteConsultado;



                    // OffCargaScreen is raised first on every path so the loading screen is hidden
                    // before any message appears.
                    OffCargaScreen.Raise();
                    RespuestaConsultaCliente.Raise(JSObject["mensaje"]);

                }
                catch (Exception e)
                {
                    Debug.Log("Error " + e);
                    OffCargaScreen.Raise();
                    RespuestaConsultaCliente.Raise("Error " + e.Message);
                }
            }

        }
        catch (Exception e)
        {
            // Parse and cast failures end up here and are shown in a modal rather than through
            // RespuestaConsultaCliente.
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        // Dispose runs after both the success path and the catch blocks, releasing the request's
        // native resources.
        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Returns immediately; the lookup result arrives later through the events raised by
    /// ConsultarDataPersonaAPI.
    /// </summary>
    public void ConsultarDatosPersona(string rut)
    {
        StartCoroutine(ConsultarDataPersonaAPI(rut));
    }
    
    /// <summary>
    /// Returns immediately; the company data arrives later through RespuestaConsultaCliente and
    /// RespuestaDatosEmpresa.
    /// </summary>
    public void ConsultarDatosEmpresa(string rut)
    {
        Debug.Log("ConsultarDatosEmpresa");
        
        StartCoroutine(ConsultarDataEmpresaAPI(rut));
    }

    /// <summary>
    /// Looks up a company by RUT and stores it in DataManager.Instance.EmpresaConsultada. The flat
    /// fields of "objetoGenerico" are regrouped into the nested Direccion and Contacto objects of
    /// Empresa.
    /// </summary>
    public IEnumerator ConsultarDataEmpresaAPI(string _rut)
    {

        
        string route = DEFAULT_API + DATA_EMPRESA;
        var credencialesCliente = new CredencialesCliente
        {
            rut = _rut
        };

        UnityWebRequest ClientesRequest = CreateRequestData(route, ApiController.RequestType.POST, credencialesCliente);
        yield return ClientesRequest.SendWebRequest();

        var jsonString = ClientesRequest.downloadHandler.text;

        // Cleared before parsing so a failed lookup leaves null rather than the previous company.
        DataManager.Instance.EmpresaConsultada = null;

        try
        {
            JSONObject JSObject = (JSONObject)JSON.Parse(jsonString);

            if (!JSObject["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(JSObject["error"]);
            }
            else
            {
                try
                {
                    // rut_empresa is read from the response key "id_rut"; address and contact
                    // fields come from the top level of "objetoGenerico", not from nested objects.
                    var empresaConsultada = new Empresa
                    {
                        rut_empresa = JSObject["objetoGenerico"]["id_rut"],
                        razon_social = JSObject["objetoGenerico"]["razon_social"],
                        giro = JSObject["objetoGenerico"]["giro"],
                        
                        direccion = new Direccion
                        {
                            direccion = JSObject["objetoGenerico"]["direccion"],
                            comuna = JSObject["objetoGenerico"]["comuna"],
                            ciudad = JSObject["objetoGenerico"]["ciudad"]
                        },

                        contacto = new Contacto
                        {
                            telefono_principal = JSObject["objetoGenerico"]["telefono_principal"],
                            telefono_secundario = JSObject["objetoGenerico"]["telefono_secundario"],
                            email = JSObject["objetoGenerico"]["email"]
                        }
                    };

                    DataManager.Instance.EmpresaConsultada = empresaConsultada;

                    OffCargaScreen.Raise();
                    RespuestaConsultaCliente.Raise(JSObject["mensaje"]);
                    // RespuestaDatosEmpresa is raised after the generic message event, so its
                    // handlers run with the company already stored.
                    RespuestaDatosEmpresa.Raise();
                    
                }
                catch (Exception e)
                {
                    // A mapping error here is only logged; no event or modal is raised on this
                    // path.
                    Debug.Log("Error " + e);
                }
            }

        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        ClientesRequest.Dispose();
    }
    #endregion

    #region ClienteCRUD
    
    /// <summary>
    /// Starts the create-or-update coroutine for a private client and returns at once.
    /// </summary>
    public void AltaClienteParticular(ClienteParticular cp)
    {
        StartCoroutine(AltaOModificacionClienteParticularAPI(cp));
    }
    
    /// <summary>
    /// Starts the create-or-update coroutine for a company client and returns at once.
    /// </summary>
    public void AltaClienteEmpresa(ClienteEmpresa ce)
    {
        StartCoroutine(AltaOModificacionClienteEmpresaAPI(ce));
    }
    
    /// <summary>
    /// Posts a company client to the registration route and shows the server's "mensaje" or "error"
    /// in a modal. The same route serves both creation and modification, as far as the server
    /// decides from the body.
    /// </summary>
    public IEnumerator AltaOModificacionClienteEmpresaAPI(ClienteEmpresa ce)
    {
        
        string route = DEFAULT_API + ALTA_CLIENTE_EMPRESA;

        // The ClienteEmpresa object itself is handed to CreateRequestData as the request body.
        UnityWebRequest ClientesRequest = CreateRequestData(route, ApiController.RequestType.POST, ce);

        yield return ClientesRequest.SendWebRequest();

        var jsonString = ClientesRequest.downloadHandler.text;

        try
        {
            JSONObject JSObject = (JSONObject)JSON.Parse(jsonString);

            // When the server accepts the request, the modal text comes from "mensaje" and
            // AltaClientesExitosa is raised afterwards, so listeners can refresh after the
            // message.
            if (!JSObject["success"].AsBool)
            {
                Modal.Raise(JSObject["error"]);
            }
            else
            {
                Modal.Raise(JSObject["mensaje"]);
                AltaClientesExitosa.Raise();
            }
            
        }
        catch (Exception e)
        {

            // Only the exception path raises OffCargaScreen here; the normal response paths raise
            // Modal alone.
            OffCargaScreen.Raise();
            
            Modal.Raise(" Error : " + e.Message);
        }
        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Same flow as the company variant, posting a ClienteParticular to the private-client route
    /// and raising AltaClientesExitosa on success.
    /// </summary>
    public IEnumerator AltaOModificacionClienteParticularAPI(ClienteParticular cp)
    {
        
        string route = DEFAULT_API + ALTA_CLIENTE_PERSONA;

        UnityWebRequest ClientesRequest = CreateRequestData(route, ApiController.RequestType.POST, cp);

        yield return ClientesRequest.SendWebRequest();

        var jsonString = ClientesRequest.downloadHandler.text;

        try
        {
            JSONObject JSObject = (JSONObject)JSON.Parse(jsonString);

            if (!JSObject["success"].AsBool)
            {
                Modal.Raise(JSObject["error"]);
            }
            else
            {
                Modal.Raise(JSObject["mensaje"]);
                AltaClientesExitosa.Raise();
            }
            
        }
        catch (Exception e)
        {

            OffCargaScreen.Raise();
            
            Modal.Raise(" Error : " + e.Message);
        }
        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Sends a GET to DEFAULT_API plus the given route and logs the body, which is expected to be a
    /// JSON array.
    /// </summary>
    public IEnumerator TestURI(string route)
    {
        string fullRoute = DEFAULT_API + route;
        UnityWebRequest ClientesRequest = CreateRequestData(fullRoute, ApiController.RequestType.GET);

        yield return ClientesRequest.SendWebRequest();

        var jsonString = ClientesRequest.downloadHandler.text;
        // The body is cast to JSONArray here, before the try block that follows.
        JSONArray JSArray = (JSONArray)JSON.Parse(jsonString);

        try
        {
            Debug.Log(JSArray);

        }
        catch (Exception e)
        {
            Debug.Log("Error "+e);
        }
        ClientesRequest.Dispose();
    }
    

    #endregion

    #region EllosNoMeDejaronNombrarlos


    /// <summary>
    /// Looks up a private person's data by RUT and stores it in DataManager.ParticularConsultado,
    /// raising RespuestaConsultaCliente with the server message and then RespuestaDatosPersona.
    /// </summary>
    public IEnumerator ConsultarDataPersonaAPI(string _rut)
    {
        
        string route = DEFAULT_API + DATA_PERSONA;
        var credencialesCliente = new CredencialesCliente
        {
            rut = _rut
        };

        UnityWebRequest ClientesRequest = CreateRequestData(route, ApiController.RequestType.POST, credencialesCliente);
        yield return ClientesRequest.SendWebRequest();

        var jsonString = ClientesRequest.downloadHandler.text;

        // ParticularConsultado is accessed on the DataManager type itself, not on Instance like
        // the other lookups.
        DataManager.ParticularConsultado = null;
        
        
        try
        {
            JSONObject JSObject = (JSONObject)JSON.Parse(jsonString);

            if (!JSObject["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(JSObject["error"]);
            }
            else
            {
                try
                {
                    // Every field of DatosParticular is read from the top level of
                    // "objetoGenerico", including address and phone data.
                    var datosParticular = new DatosParticular
                    {
                        id_rut = JSObject["objetoGenerico"]["id_rut"],
                        nombre = JSObject["objetoGenerico"]["nombre"],
                        fecha_nacimiento = JSObject["objetoGenerico"]["fecha_nacimiento"],
                        direccion = JSObject["objetoGenerico"]["direccion"],
                        comuna = JSObject["objetoGenerico"]["comuna"],
                        ciudad = JSObject["objetoGenerico"]["ciudad"],
                        telefono_principal = JSObject["objetoGenerico"]["telefono_principal"],
                        telefono_secundario = JSObject["objetoGenerico"]["telefono_secundario"],
                        email = JSObject["objetoGenerico"]["email"]
                    };


                    DataManager.ParticularConsultado = datosParticular;



                    OffCargaScreen.Raise();
                    RespuestaConsultaCliente.Raise(JSObject["mensaje"]);
                    // Raised last so its handlers see the stored data and the message already
                    // dispatched.
                    RespuestaDatosPersona.Raise();
                    
                }
                catch (Exception e)
                {
                    Debug.Log("Error " + e);
                    // Unlike ConsultarClienteAPI, mapping errors here go to Modal with the full
                    // exception text, and OffCargaScreen is not raised on this path.
                    Modal.Raise("Error " + e);
                }
            }

        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            
            Modal.Raise("Error " + e);
        }
        ClientesRequest.Dispose();
    }
    
    #endregion
    
    #region clienteCreditos
        /// <summary>
        /// Starts the coroutine that changes whether a client has credit; the updated client
        /// arrives later via RespuestaActualizarEstadoCreditoCliente.
        /// </summary>
        public void ActualizarEstadoCreditoCliente(int idCliente, bool poseeCredito)
        {
            StartCoroutine(ActualizarEstadoCreditoClienteAPI(idCliente, poseeCredito));
        }

        /// <summary>
        /// Posts the client id and credit flag, then replaces
        /// DataManager.Instance.clienteConsultado with the client record the server returns. Errors
        /// from the server, from mapping and from parsing each go to Modal with their own prefix.
        /// </summary>
        public IEnumerator ActualizarEstadoCreditoClienteAPI(int idCliente, bool poseeCredito)
        {
            string route = DEFAULT_API + ACTUALIZAR_ESTADO_CLIENTE;

            // The body is built by hand as a SimpleJSON object with the keys "idCliente" and
            // "poseeCredito", for example {"idCliente":5,"poseeCredito":true}.
            JSONObject requestBody = new JSONObject();
            requestBody.Add("idCliente", idCliente);
            requestBody.Add("poseeCredito", poseeCredito);

            // The serialized JSON text is passed here, while the other requests in this class pass
            // model objects.
            UnityWebRequest request = CreateRequestData(route, ApiController.RequestType.POST, requestBody.ToString());

            yield return request.SendWebRequest();

            var jsonString = request.downloadHandler.text;
        
            try
            {
                JSONObject JSObject = (JSONObject)JSON.Parse(jsonString);

                if (!JSObject["success"].AsBool)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise(JSObject["error"]);
                }
                else
                {
                    // Numeric fields are read with AsInt here, and an empty or missing fecha_baja
                    // becomes null instead of being converted.
                    try
                    {
                        // Parsear el cliente igual que en ConsultarClienteAPI
                        var clienteActualizado = new Cliente()
                        {
                            id = JSObject["objetoGenerico"]["id"].AsInt,
                            id_rut = JSObject["objetoGenerico"]["id_rut"],
                            nombre = JSObject["objetoGenerico"]["nombre"],
                            fecha_alta = JSObject["objetoGenerico"]["fecha_alta"],
                            fecha_baja = (DateTime?)(string.IsNullOrEmpty(JSObject["objetoGenerico"]["fecha_baja"]) ? null : JSObject["objetoGenerico"]["fecha_baja"]),
                            estado = JSObject["objetoGenerico"]["estado"].AsBool,
                            posee_credito = JSObject["objetoGenerico"]["posee_credito"].AsBool,
                            id_credito = JSObject["objetoGenerico"]["id_credito"].AsInt,
                            id_tipoCliente = JSObject["objetoGenerico"]["id_tipoCliente"].AsInt,
                            email = JSObject["objetoGenerico"]["email"],
                            telefono_principal = JSObject["objetoGenerico"]["telefono_principal"],
                            id_direccion = JSObject["objetoGenerico"]["id_direccion"].AsInt,
                            id_contacto = JSObject["objetoGenerico"]["id_contacto"].AsInt
                        };

                        // Overwrites the client that ConsultarClienteAPI stored, so screens
                        // reading clienteConsultado see the new credit state.
                        DataManager.Instance.clienteConsultado = clienteActualizado;
                    
                        OffCargaScreen.Raise();
                        Modal.Raise(JSObject["mensaje"]);
                        RespuestaActualizarEstadoCreditoCliente.Raise();
                    
                    }
                    catch (Exception e)
                    {
                        // Mapping errors get a message distinct from the outer "Error general"
                        // one, so the two failure stages can be told apart.
                        Debug.Log("Error al deserializar cliente actualizado: " + e);
                        OffCargaScreen.Raise();
                        Modal.Raise("Error al procesar cliente actualizado: " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Error general: " + e.Message);
            }
            request.Dispose();
        }


        /// <summary>
        /// Inicia la Coroutine para consultar un crédito específico por RUT.
        /// </summary>
        /// <param name="rut">RUT de la persona cuyo crédito se desea consultar.</param>
        public void ConsultarCreditoPorRut(string rut)
        {
            // Starts the credit lookup; the result arrives through RespuestaCreditoCliente and
            // DataManager.Instance.CreditoClienteConsultado.
            StartCoroutine(ConsultarCreditoPorRutAPI(rut));
        }

        /// <summary>
        /// Coroutine para realizar la consulta del crédito específico por RUT.
        /// </summary>
        /// <param name="rut">RUT de la persona cuyo crédito se desea consultar.</param>
        private IEnumerator ConsultarCreditoPorRutAPI(string rut)
        {
            // Fetches the joined client-and-credit record for a RUT and maps it into
            // CreditoCliente, clearing the stored credit first so a failed lookup leaves null.
            string route = DEFAULT_API + CONSULTAR_CREDITO_CLIENTE; 

            // Crear el cuerpo de la solicitud con el RUT
            var requestData = new { rut };

            // The body is an anonymous object whose only member is named rut.
            UnityWebRequest creditoRequest = CreateRequestData(route, ApiController.RequestType.POST, requestData);

            yield return creditoRequest.SendWebRequest();

            string jsonString = creditoRequest.downloadHandler.text;
            
            JSONNode ResponseData = JSON.Parse(jsonString);
            
            // Cleared after the response arrives and before parsing, so listeners never keep a
            // previous client's credit.
            DataManager.Instance.CreditoClienteConsultado = null;

            try
            {

                // Any exception thrown while mapping, including a bad date or number, is caught
                // below and shown as "Error al procesar crédito".
                if (!ResponseData["success"].AsBool)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise(ResponseData["error"]);
                }
                else
                {
                    JSONNode creditoData = ResponseData["objetoGenerico"];
                    
                    // SimpleJSON compares a missing or JSON null node as equal to null, so an
                    // absent "objetoGenerico" produces the "not found" modal.
                    if (creditoData == null)
                    {
                        OffCargaScreen.Raise();
                        Modal.Raise("Crédito no encontrado");
                    }
                    else
                    {
                        // Amounts are parsed with the invariant culture, so "1500.50" is read as
                        // 1500.50 whatever the device's regional settings. Optional dates and the
                        // interest rate become null when their field is empty, while
                        // cliente_fecha_alta is always parsed and throws if it is missing.
                        var creditoCliente = new CreditoCliente 
                        {
                            RutPersona = creditoData["rut_persona"],
                            NombreCompleto = creditoData["nombre_completo"],
                            IdCliente = creditoData["id_cliente"].AsInt,
                            ClienteFechaAlta = DateTime.Parse(creditoData["cliente_fecha_alta"]),
                            ClienteFechaBaja = !string.IsNullOrEmpty(creditoData["cliente_fecha_baja"]) ? DateTime.Parse(creditoData["cliente_fecha_baja"]) : (DateTime?)null,
                            ClienteEstado = creditoData["cliente_estado"].AsBool,
                            ClientePoseeCredito = creditoData["cliente_posee_credito"].AsBool,
                            ClienteIdTipoCliente = creditoData["cliente_id_tipoCliente"].AsInt,

                            // Datos del Crédito
                            IdCredito = creditoData["id_credito"].AsInt,
                            Cupo = decimal.Parse(creditoData["credito_cupo"], CultureInfo.InvariantCulture),
                            CupoUtilizado = decimal.Parse(creditoData["credito_cupo_utilizado"], CultureInfo.InvariantCulture),
                            VencimientoPeriodo = decimal.Parse(creditoData["credito_vencimiento_periodo"], CultureInfo.InvariantCulture),
                            CreditoFechaAlta = !string.IsNullOrEmpty(creditoData["credito_fecha_alta"]) ? DateTime.Parse(creditoData["credito_fecha_alta"]) : (DateTime?)null,
                            CreditoFechaBaja = !string.IsNullOrEmpty(creditoData["credito_fecha_baja"]) ? DateTime.Parse(creditoData["credito_fecha_baja"]) : (DateTime?)null,
                            CreditoFechaModificacion = !string.IsNullOrEmpty(creditoData["credito_fecha_modificacion"]) ? DateTime.Parse(creditoData["credito_fecha_modificacion"]) : (DateTime?)null,
                            DiaPago = creditoData["credito_dia_pago"].AsInt,
                            Interez = !string.IsNullOrEmpty(creditoData["credito_interez"]) ? float.Parse(creditoData["credito_interez"], CultureInfo.InvariantCulture) : (float?)null
                        };

                            
                        // Stored before RespuestaCreditoCliente is raised so handlers can read it
                        // straight away.
                        DataManager.Instance.CreditoClienteConsultado = creditoCliente;

                        OffCargaScreen.Raise();
                        // The data event fires before the modal with the server's "mensaje".
                        RespuestaCreditoCliente.Raise();
                        Modal.Raise(ResponseData["mensaje"]);
                    }
                }

            }
            catch (Exception e)
            {
                Debug.Log("Error " + e);
                OffCargaScreen.Raise();
                Modal.Raise("Error al procesar crédito: " + e.Message);
            }
            creditoRequest.Dispose();
        }

        #endregion
        #region HistorialCredito

        /// <summary>
        /// Inicia la Coroutine para consultar el historial de crédito mensual.
        /// </summary>
        public void ConsultarHistorialCredito(int idCredito)
        {
            // Starts loading the movement history of one credit into
            // DataManager.Instance.HistorialCredito; completion is signalled by
            // RespuestaHistorialCredito.
            StartCoroutine(ConsultarHistorialCreditoRoutine(idCredito));
        }

        /// <summary>
        /// Coroutine para realizar la consulta del historial de crédito mensual.
        /// </summary>
        private IEnumerator ConsultarHistorialCreditoRoutine(int idCredito)
        {
            // Posts the credit id and rebuilds DataManager.Instance.HistorialCredito from the
            // returned array, one HistorialCreditoResult per movement, in the order the server
            // sends them.
            string route = DEFAULT_API + CONSULTAR_HISTORIAL_CREDITO_CLIENTE;

            // Crear el cuerpo de la solicitud con el idCredito
            var requestData = new { idCredito };

            // The body is an anonymous object with a single member named idCredito.
            UnityWebRequest historialRequest = CreateRequestData(route, ApiController.RequestType.POST, requestData);

            yield return historialRequest.SendWebRequest();

            string jsonString = historialRequest.downloadHandler.text;

            JSONNode ResponseData = JSON.Parse(jsonString);
            // The list is emptied in place rather than replaced, so code that holds a reference to
            // it sees the same list refilled.
            DataManager.Instance.HistorialCredito.Clear();

            try
            {

                // On a server-side error the list stays empty and only the error modal is shown.
                if (!ResponseData["success"].AsBool)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise(ResponseData["error"]);
                }
                else
                {
                    // Extraer la lista del historial desde "objetoGenerico"
                    JSONArray historialList = ResponseData["objetoGenerico"].AsArray;

                    // Recorrer el array JSON y mapearlo directamente sin DTOs intermedios
                    foreach (JSONNode hm in historialList)
                    {
                        // Monto uses the invariant culture like the credit amounts; empty
                        // id_documento becomes a null int and empty comentario becomes null, so
                        // consumers must handle both.
                        var historialCredito = new HistorialCreditoResult
                        {
                            Id = hm["id"].AsInt,
                            Fecha = DateTime.Parse(hm["fecha"]),
                            Monto = decimal.Parse(hm["monto"], CultureInfo.InvariantCulture),
                            IdTipoMovimiento = hm["id_tipoMovimiento"].AsInt,
                            TipoMovimientoNombre = hm["TipoMovimientoNombre"],
                            IdCredito = hm["id_credito"].AsInt,
                            IdDocumento = !string.IsNullOrEmpty(hm["id_documento"]) ? hm["id_documento"].AsInt : (int?)null,
                            IdCajero = hm["id_cajero"].AsInt,
                            CajeroNombre = hm["CajeroNombre"],
                            Comentario = string.IsNullOrEmpty(hm["comentario"]) ? null : hm["comentario"],
                            IdSucursal = hm["id_sucursal"].AsInt,
                            SucursalNombre = hm["SucursalNombre"]
                        };

                        // Agregar el historial mapeado a HistorialCredito  
                        DataManager.Instance.HistorialCredito.Add(historialCredito);
                    }


                    // Raised only after every entry has been added, so handlers see the complete
                    // list.
                    OffCargaScreen.Raise();
                    RespuestaHistorialCredito.Raise();
                }

            }
            catch (Exception e)
            {
                Debug.Log("Error al procesar historial: " + e);
                OffCargaScreen.Raise();
                Modal.Raise("Error al procesar historial: " + e.Message);
            }

            historialRequest.Dispose();
        }
        #endregion

        #region Personas
        public void ConsultarRutPersona(string rut)
        {
            // Starts the person lookup by RUT; results come back through PersonaConsultadaRecibida
            // and RespuestaConsultaPersona.
            StartCoroutine(ConsultarPersonaRoutine(rut));
        }


        private IEnumerator ConsultarPersonaRoutine(string _rut)
        {

            // This route is a literal path appended to DEFAULT_API, not one of the route
            // constants.
            string route = DEFAULT_API + "/api/Persona/ConsultaPersona";
            var credencialesPersona = new ConsultaPersonaViewModel
            {
                rut = _rut
            };

            UnityWebRequest personaRequest = CreateRequestData(route, ApiController.RequestType.POST, credencialesPersona);
            yield return personaRequest.SendWebRequest();

            string jsonString = personaRequest.downloadHandler.text;
            JSONNode ResponseData = JSON.Parse(jsonString);

           // Reset to null before parsing so a failed lookup does not leave the previous person in
           // place.
           DataManager.Instance.PersonaConsultada = null;

            try
            {
                
                // A rejected lookup shows a fixed "not found" modal and sends "Persona no
                // registrada" to RespuestaConsultaPersona, ignoring the server's error text.
                if (!ResponseData["success"].AsBool)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise("Persona no encontrada");
                    RespuestaConsultaPersona.Raise("Persona no registrada");
                }
                else
                {
                    // Extraer datos de "objetoGenerico"
                    JSONNode personaData = ResponseData["objetoGenerico"];

                    // Validar si "objetoGenerico" está presente
                    if (personaData == null)
                    {
                        // Here only the modal is shown; RespuestaConsultaPersona is not raised on
                        // this path.
                        OffCargaScreen.Raise();
                        Modal.Raise("Persona no encontrada");
                    }
                    else
                    {
                        // Mapear la respuesta
                        var personaConsultada = new Persona
                        {
                            rut_persona = personaData["rut_persona"],
                            nombre_completo = personaData["nombre_completo"],
                            fecha_nacimiento = personaData["fecha_nacimiento"],
                            Direccion = new Direccion
                            {
                                direccion = personaData["direccion"]["direccion"],
                                comuna = personaData["direccion"]["comuna"],
                                ciudad = personaData["direccion"]["ciudad"]
                            },
                            Contacto = new Contacto
                            {
                                telefono_principal = personaData["contacto"]["telefono_principal"],
                                telefono_secundario = personaData["contacto"]["telefono_secundario"],
                                email = personaData["contacto"]["email"]
                            }
                        };

                        // Guardar el resultado en DataManager
                        DataManager.Instance.PersonaConsultada = personaConsultada;

                        // Unlike the other lookups, Persona reads its address and contact from the
                        // nested "direccion" and "contacto" objects of the response.
                        OffCargaScreen.Raise();

                        // PersonaConsultadaRecibida fires before the status text, so data
                        // listeners run first.
                        PersonaConsultadaRecibida.Raise();
                        RespuestaConsultaPersona.Raise("Persona encontrada");
                    }
                }

            }
            catch (Exception e)
            {
                Debug.Log("Error " + e);
                OffCargaScreen.Raise();
                Modal.Raise("Error " + e);
            }

            personaRequest.Dispose();
        }

    #endregion
        #region CARGO
        /// <summary>
        /// Starts loading the list of job positions into DataManager.Instance.Cargos.
        /// </summary>
        public void ListarCargos()
        {
            StartCoroutine(ListarCargosAPI());
        }
        /// <summary>
        /// Uso: Coroutine de la Api
        /// </summary>
        public IEnumerator ListarCargosAPI()
        {

            // Fetches all positions with a GET and rebuilds DataManager.Instance.Cargos, reporting
            // failures through RespuestaConsultaCargos or Modal.
            string route = DEFAULT_API + GET_CARGOS;

            UnityWebRequest cargosRequest = CreateRequestData(route, RequestType.GET);

            yield return cargosRequest.SendWebRequest();

            string jsonString = cargosRequest.downloadHandler.text;

            JSONNode ResponseData = JSON.Parse(jsonString);

            // LimpiarCargos runs before parsing, so the list is empty if the request fails.
            DataManager.Instance.LimpiarCargos();

            try
            {
                // The array is read before the success check; on an error response it is simply
                // not used.
                JSONArray JsonCargos = ResponseData["objetoGenerico"].AsArray;

                if (!ResponseData["success"].AsBool)
                {
                    OffCargaScreen.Raise();
                    RespuestaConsultaCargos.Raise(ResponseData["error"]);
                }
                else
                {
                    try
                    {
                        //Lista de cargos
                        foreach (JSONNode c in JsonCargos)
                        {
                            // Each element needs an "id" and a "cargo" field; a missing id reads
                            // as 0 through AsInt.
                            var cargo = new Cargo
                            {
                                id = c["id"].AsInt,
                                cargo = c["cargo"]
                            };
                            
                            DataManager.Instance.Cargos.Add(cargo);
                        }


                        OffCargaScreen.Raise();
                        ListaCargosRecibida.Raise();

                        
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Error " + e);
                        OffCargaScreen.Raise();
                        RespuestaConsultaCargos.Raise("Error " + e);

                    }
                }


            }
            catch (Exception e)
            {
                // Whatever happens in the try block, the finally that follows calls
                // DataManager.Instance.CompletarTarea, including after an error response or an
                // exception.
                OffCargaScreen.Raise();
                Modal.Raise(" Error : " + e.Message);
            }
            finally
            {
                // XD Es necesario para que no siga cargando al infinito
                DataManager.Instance.CompletarTarea();
            }

            // Disposed only after the finally block, so the task is marked complete even if
            // parsing failed.
            cargosRequest.Dispose();
        }

        #endregion
        

        /// <summary>
        /// Starts fetching the cash withdrawals of one register for a given month and year.
        /// </summary>
        public void TraerRetirosPorMesYCaja(int idSucursal, int idCaja, int mes, int anio)
        {
            StartCoroutine(TraerRetirosPorMesYCajaAPI(idSucursal, idCaja, mes, anio));
        }

        private IEnumerator TraerRetirosPorMesYCajaAPI(int idSucursal, int idCaja, int mes, int anio)
        {
            // Posts branch, register, month and year and replaces
            // DataManager.Instance.retirosDelMes with the converted "objetoGenerico" array.
            string route = DEFAULT_API + GET_RETIROS_MES_CAJA;

              // For example, Mes = 3 and Anio = 2024 would request March 2024 for the given
              // register and branch.
              RetirosPorMesYCajaRequest bodyRequest = new RetirosPorMesYCajaRequest()
                {
                    IdSucursal = idSucursal,
                    IdCaja = idCaja,
                    Mes = mes,
                    Anio = anio
                };

                UnityWebRequest retirosRequest = CreateRequestData(route, RequestType.POST, bodyRequest);

                yield return retirosRequest.SendWebRequest();

            // The previous month's withdrawals are cleared next, before the new list is parsed, so
            // a failure leaves an empty list.
            string jsonString = retirosRequest.downloadHandler.text;
            
                //Vaciar la lista de retiros del mes
                DataManager.Instance.retirosDelMes.Clear();
                
                try
                {
                    JSONObject ResponseData = (JSONObject)JSON.Parse(jsonString);
                
                    if (!ResponseData["success"].AsBool)
                    {
                        Modal.Raise(ResponseData["error"]);
                        // yield break ends the coroutine, but the finally block still runs, so the
                        // loading screen is hidden and the request is disposed here too.
                        yield break;
                    }

                    // Conversion is delegated to ConvertirJSONARetiros; any exception it throws is
                    // caught below.
                    List<RetiroResultViewModel> retirosDelMes = ConvertirJSONARetiros(ResponseData["objetoGenerico"]);
                    
                    // The stored list is replaced by a new instance rather than refilled, unlike
                    // the history and cash-register lists.
                    DataManager.Instance.retirosDelMes = retirosDelMes;

                    RetirosMensualesRecibidos.Raise();
                    
                }
                catch (Exception e)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise("Error en TraerRetirosPorMesYCajaAPI: " + e.Message);
                }
                finally
                {
                    // This finally block runs on every exit, making it the single place where the
                    // request is disposed for this coroutine.
                    OffCargaScreen.Raise();
                    retirosRequest.Dispose();
                }
            
        }

        /// <summary>
        /// Starts loading the cash registers of a branch into DataManager.cajasConsultadas.
        /// </summary>
        public void TraerCajasPorSucursal(int idSucursal)
        {
            StartCoroutine(TraerCajasPorSucursalAPI(idSucursal));
        }
        /// <summary>
        /// Uso : Coroutine de la Api
        /// </summary>
        private IEnumerator TraerCajasPorSucursalAPI(int idSucursal)
        {

            // Posts the branch id and fills DataManager.cajasConsultadas with one Caja per element
            // of "objetoGenerico", then raises ListaCajasRecibida.
            string route = DEFAULT_API + GET_CAJAS_POR_SUCURSAL;

            var cajaRequest = new IdSucursalViewModel
            {
                IdSucursal = idSucursal
            };

            // The body is an IdSucursalViewModel carrying only IdSucursal.
            UnityWebRequest cajasRequest = CreateRequestData(route, ApiController.RequestType.POST, cajaRequest);

            yield return cajasRequest.SendWebRequest();

            string jsonString = cajasRequest.downloadHandler.text;

            JSONNode ResponseData = JSON.Parse(jsonString);

            // The list is cleared before the response is checked, so an error or exception leaves
            // it empty.
            DataManager.cajasConsultadas.Clear();

            try
            {

                // A server-side error is shown in a modal; the list stays empty and
                // ListaCajasRecibida is not raised.
                if (!ResponseData["success"].AsBool)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise(ResponseData["error"]);
                }
                else
                {
                    try
                    {
                        
                        // Mapear la respuesta a una lista de cajas
                        foreach (JSONNode c in ResponseData["objetoGenerico"].AsArray)
                        {
                            // Field names here are camelCase ("nombreCaja", "idSucursal"), unlike
                            // the snake_case keys used by other endpoints.
                            var caja = new Caja
                            {
                                Id = c["id"].AsInt,
                                NombreCaja = c["nombreCaja"],
                                IdSucursal = c["idSucursal"].AsInt,
                            };

                            // Agregar la caja al DataManager  
                            DataManager.cajasConsultadas.Add(caja);
                        }

                        OffCargaScreen.Raise();
                        ListaCajasRecibida.Raise();


                    }
                    catch (Exception e)
                    {
                        OffCargaScreen.Raise();
                        Modal.Raise("Error al procesar las cajas: " + e);
                    }
                }

                
            }
            catch (Exception e)
            {
                // Exceptions outside the mapping block are only logged and hide the loading
                // screen; no modal is shown on this path.
                UnityEngine.Debug.LogError("Error al obtener cajas: " + e.Message);
                OffCargaScreen.Raise();
            }

            cajasRequest.Dispose();
        }
        
        /// <summary>
        /// Starts the coroutine that sends a cash register to be created or updated.
        /// </summary>
        public void ActualizarCaja(CajaViewModel caja)
        {
            StartCoroutine(ActualizarCajaAPI(caja));
        }

        private IEnumerator ActualizarCajaAPI(CajaViewModel caja)
        {
            // The same ALTA_CAJA route is used for both creation and modification.
            string route = DEFAULT_API + ALTA_CAJA;

            UnityWebRequest CajaDataRquest = CreateRequestData(route, ApiController.RequestType.POST, caja);

            yield return CajaDataRquest.SendWebRequest();
            
            var jsonString = CajaDataRquest.downloadHandler.text;

            try
            {
                JSONNode ResponseData = JSON.Parse(jsonString);

                // On rejection the server's "error" text is shown in a modal.
                if (!ResponseData["success"].AsBool)
                {
                    Modal.Raise(ResponseData["error"]);
                }
                else
                {
                    // Success raises only CajaModificacionOAltaExitoso; no message modal and no
                    // OffCargaScreen on this path.
                    CajaModificacionOAltaExitoso.Raise();
                }

            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Error al procesar la respuesta de la caja: " + e.Message);
                Modal.Raise("Error al procesar la respuesta de la caja.");
            }

            CajaDataRquest.Dispose();
        }

    #region Sucursales

        /// <summary>
        /// Starts the branch listing coroutine and returns immediately, like the other wrappers.
        /// </summary>
        public void ListarSucursales()
        {
            StartCoroutine(ListarSucursalesAPI());
        }
        


    #endregion
}
