/*
 * Shows the credit account and a paginated credit history for the client held in
 * DataManager.Instance.clienteConsultado. On enable it raises the loading event and asks
 * ApiController for the credit by RUT. CreditoClienteRecibido reads the credit result, requests
 * its history and fills the labels and buttons. HistorialCreditoRecibido loads the history rows,
 * rebuilds the Paginacion and draws one page. The navigation buttons and the redraw share
 * historialCreditoResults and paginacion, so paginacion must exist before any page change.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaClienteCredito : MonoBehaviour
{
    [Header("Datos del Cliente")]
    [Space]
    [SerializeField] TMP_Text Rut;
    [SerializeField] TMP_Text Nombre;
    [SerializeField] TMP_Text ID_Cliente;
    [SerializeField] TMP_Text Tipo_Cliente;
    [SerializeField] TMP_Text Fecha_Alta;

    [Header("Datos del Credito")]
    [Space]

    [SerializeField] TMP_Text Estado;
    [SerializeField] TMP_Text Interez;
    [SerializeField] TMP_Text DiaPago;
    [SerializeField] TMP_Text CupoTotal;
    [SerializeField] TMP_Text CupoDisponible;
    [SerializeField] TMP_Text CupoUtilizado;

    [Header("Paginacion Historial Credio")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;    
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    [SerializeField] private FilaHistorialCredito filaHistorialCredito;
    public Transform ColumnTransform;
    [SerializeField] private TMP_Text HistorialCredito_OutText;

    /// <summary>
    /// Page size given to every Paginacion this view builds, including the empty one made when
    /// clearing.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 10;
    private Paginacion paginacion;

    /// <summary>
    /// Holds the rows being paged: an empty list after LimpiarFormulatio, or DataManager's history
    /// list itself when that list has entries.
    /// </summary>
    private List<HistorialCreditoResult> historialCreditoResults = new List<HistorialCreditoResult>();
    public Color oddColor;
    public Color evenColor;

    public GameEventSO OnCargaScreen;

    Cliente clienteSeleccionado;
    CreditoCliente creditoCliente;
    [SerializeField] TMP_Text OutConsultaText;

    [SerializeField] GameObject BotonAltaCredito;
    [SerializeField] GameObject BotonBajaCredito;

    public UnityEngine.Events.UnityEvent ModalAdmin;

    public void SolicitarAltaCredito()
    {
        ModalAdmin.Invoke();
    }

    public void ActualizarDatosCreditoCliente()
    {
        // Relies on clienteSeleccionado, which is only assigned in OnEnable.
        SolicitarCreditoCliente(clienteSeleccionado.id_rut);
    }

    public void SolicitarCreditoCliente(string rutCliente)
    {
        // The loading event is raised before the request, so the loading screen shows while the
        // query runs.
        OnCargaScreen.Raise();
        ApiController.Instance.ConsultarCreditoPorRut(rutCliente);
    }


    private void OnEnable()
    {
        clienteSeleccionado = DataManager.Instance.clienteConsultado;
        // A fresh credit query is sent every time the view is enabled, not just the first time.
        SolicitarCreditoCliente(clienteSeleccionado.id_rut);
        
        // Each listener added here is removed in OnDisable, so re-enabling the view does not stack
        // duplicate handlers.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }


    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SiguientePagina()
    {
        // paginacion stays null until HistorialCreditoRecibido or LimpiarDatosPaginacion has run.
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    

    public void HistorialCreditoRecibido()
    {
        // Clearing first makes historialCreditoResults empty, so when DataManager has no history
        // the pagination is built with a count of 0.
        LimpiarFormulatio();
 

        if (DataManager.Instance.HistorialCredito.Count == 0)
        {
            HistorialCredito_OutText.text = "No hay movimientos de Creditp.";
        }
        else
        {
            HistorialCredito_OutText.text = "";
            historialCreditoResults = DataManager.Instance.HistorialCredito;
        }
        InicializarPaginacion(historialCreditoResults.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {

  
        // An empty history clears the view and returns, so both buttons stay disabled as
        // LimpiarDatosPaginacion left them.
        if (historialCreditoResults.Count == 0)
        {
            LimpiarFormulatio();
            return;
        }
        // Botones de navegacion
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();
        


        LimpiarLista(ColumnTransform);
        // Instanciar nuevos movimientos
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), historialCreditoResults.Count); i++)
        {
            HistorialCreditoResult hist = historialCreditoResults[i];
            FilaHistorialCredito filaHistorial = Instantiate(filaHistorialCredito, ColumnTransform);
            // The number shown counts across all pages, not within the page: index 10 on the
            // second page shows 11.
            int pos = i + 1;
            PopulateDatosHistorial(pos, filaHistorial, hist);


        }
        ActualizarTextoPaginacion();


    }

    private void ActualizarTextoPaginacion()
    {

        // Actualizar texto de información de página

        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    private void PopulateDatosHistorial(int pos, FilaHistorialCredito f, HistorialCreditoResult h)
    {
        // Only rows that have a document id get an enabled view button.
        if (h.IdDocumento != null)
        {
            f.SetIdDocumento(h.IdDocumento.Value);
            f.verButton.interactable = true;
        }
        else
            f.verButton.interactable = false;
  
        f.Numero.text = pos.ToString();
        f.Fecha.text = h.Fecha.ToString("dd-MM-yyyy");
        f.Comentario.text = h.Comentario;
        f.NombreSucursal.text = h.SucursalNombre;
        f.NombreCajero.text = h.CajeroNombre;
        f.TipoMovimento.text = h.TipoMovimientoNombre;
        // The "0" format shows the amount rounded to a whole number, with no decimals.
        f.Monto.text = h.Monto.ToString("0");
    }

    public void LimpiarFormulatio()
    {
        LimpiarLista(ColumnTransform);
        historialCreditoResults = new List<HistorialCreditoResult>();
        LimpiarDatosPaginacion();
    }

    public void LimpiarDatosPaginacion()
    {
        paginacion = new Paginacion(0, elementosPorPagina, 1);
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";
        botonPaginaSiguiente.interactable = false;
        botonPaginaAnterior.interactable = false;
    }

    public void LimpiarLista(Transform content)
    {
        // Destroy takes effect at the end of the frame, so childCount does not shrink during the
        // loop and each index stays valid.
        if (content.childCount > 1) // Mantener el primer hijo
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }
    }

    public void CreditoClienteRecibido()
    {
        creditoCliente = DataManager.Instance.CreditoClienteConsultado;
        // The history request goes out before the labels are filled and uses the IdCredito from
        // this result.
        ApiController.Instance.ConsultarHistorialCredito(creditoCliente.IdCredito);

        // Only one of the two buttons is visible: Baja when the client has credit, Alta otherwise.
        if (creditoCliente.ClientePoseeCredito)
        {
            BotonAltaCredito.SetActive(false);
            BotonBajaCredito.SetActive(true);
        }
        else
        {
            BotonAltaCredito.SetActive(true);
            BotonBajaCredito.SetActive(false);
        }

        PopulateClientData();
    }

    public void PopulateClientData()
    {
        // Estado reads "Activo" when ClientePoseeCredito is true and "Bloqueado" otherwise.
        Estado.text = creditoCliente.ClientePoseeCredito ? "Activo" : "Bloqueado";
        Rut.text = creditoCliente.RutPersona;
        Nombre.text = creditoCliente.NombreCompleto;
        ID_Cliente.text = creditoCliente.IdCliente.ToString();
        // Client type and start date come from clienteSeleccionado, not from the credit record.
        Tipo_Cliente.text = ParseTipoCliente(clienteSeleccionado.id_tipoCliente);
        Fecha_Alta.text = clienteSeleccionado.fecha_alta.ToString("dd-MM-yyyy");
        // A null interest is shown as "0".
        Interez.text = creditoCliente.Interez == null ? "0" : creditoCliente.Interez.Value.ToString("0");
        DiaPago.text = creditoCliente.DiaPago.ToString();
        decimal cupoTotal = creditoCliente.Cupo;
        decimal usado = creditoCliente.CupoUtilizado;
        // The available amount is derived here: a cupo of 500000 with 120000 used shows 380000.
        decimal disponible = cupoTotal - usado;
        CupoTotal.text = cupoTotal.ToString("0");
        CupoUtilizado.text = usado.ToString("0");
        CupoDisponible.text = disponible.ToString("0");
    }
    public string ParseTipoCliente(int num)
    {
        string texto = "";
        // A number that matches none of the three cases returns an empty string.
        switch ((tipo_cliente)num)
        {
            
            case  tipo_cliente.Empresa:
                texto = "Empresa";
                break;
            case  tipo_cliente.Particular:
                texto = "Particular";
                break;
            case  tipo_cliente.Colaborador:
                texto = "Colaborador";
                break;
        }

        return (texto);
    }

    public void AltaCredito()
    {
        OnCargaScreen.Raise();
        // Sends the client's numeric id, not its RUT; true asks for the credit to be activated.
        ApiController.Instance.ActualizarEstadoCreditoCliente(DataManager.Instance.clienteConsultado.id, true);
    }

    public void BajaCredito()
    {
        OnCargaScreen.Raise();
        // Same call as AltaCredito but with false, asking for the credit to be deactivated.
        ApiController.Instance.ActualizarEstadoCreditoCliente(DataManager.Instance.clienteConsultado.id, false);
    }
}
