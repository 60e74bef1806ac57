using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Guarda lo que responde la API y hace la carga inicial (cargos, sucursales, categorías de servicio).
/// </summary>
public class DataManager : MonoBehaviour
{
    public static DataManager Instance;

    public GameEventSO OffCargaScreen;

    public Cliente clienteConsultado;
    public Empresa EmpresaConsultada;
    public static DatosParticular ParticularConsultado;
    public Persona PersonaConsultada;
    public CreditoCliente CreditoClienteConsultado;
    public List<HistorialCreditoResult> HistorialCredito = new List<HistorialCreditoResult>();
    public List<Cargo> Cargos = new List<Cargo>();
    public List<RetiroResultViewModel> retirosDelMes = new List<RetiroResultViewModel>();
    public static List<Caja> cajasConsultadas = new List<Caja>();
    public List<Sucursal> Sucursales = new List<Sucursal>();
    public List<TipoServicio> tiposServicios = new List<TipoServicio>();

    private int tareasPendientes;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        tareasPendientes = 3;
        ApiController.Instance.ListarCargos();
        ApiController.Instance.ListarSucursales();
        ApiController.Instance.ListarTiposServicio();
    }

    public void LimpiarCargos()
    {
        Cargos.Clear();
    }

    /// <summary>
    /// Cuenta las cargas iniciales; con la última termina la pantalla de carga.
    /// </summary>
    public void CompletarTarea()
    {
        tareasPendientes--;
        if (tareasPendientes == 0)
        {
            OffCargaScreen.Raise();
        }
    }
}
