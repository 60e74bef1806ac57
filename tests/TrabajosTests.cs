/*
 * Drives the client through end-to-end scenarios against the in-memory API that Servidor.Crear
 * builds. Each test starts that server on a free port, points API_URL at it, builds an Escena and
 * runs textual actions of the form "Component.Method args" through Hacer. It then asserts on
 * DataManager fields, on escena.eventos, and on the state Escena.Estado returns keyed by
 * "View/child". Events are recorded by name, with ": text" appended for string events, and the
 * Modal and RespuestaConsulta checks match on that form. The RUTs, ids and amounts come from the
 * records seeded in the server's datos.json.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Cada trabajo por la escena del ejemplo, contra la API de prueba en un puerto libre, con la configuración regional de Chile.
/// </summary>
public class TrabajosTests : IDisposable
{
    /// <summary>
    /// Port 0 lets the OS pick a free port, and api.Urls.First() reports the real address once the
    /// server has started. xUnit builds a new instance per test, so every test gets a server
    /// freshly seeded from datos.json. Parallel runs are disabled because API_URL and
    /// DataManager.Instance are shared across the whole process.
    /// </summary>
    readonly WebApplication api = Servidor.Crear(new[] { "--urls", "http://127.0.0.1:0" });
    readonly Escena escena;

    public TrabajosTests()
    {
        // es-CL writes decimals with a comma, which checks that amounts are parsed with the
        // invariant culture and not the current one.
        CultureInfo.CurrentCulture = new CultureInfo("es-CL");
        api.StartAsync().Wait();
        // Must follow StartAsync, since the bound URL is only known after the server starts.
        // DEFAULT_API reads this variable on every request.
        Environment.SetEnvironmentVariable("API_URL", api.Urls.First());
        escena = new Escena();
        Player.Settle();
    }

    /// <summary>
    /// Stopping the server here also covers tests that already stopped it themselves.
    /// </summary>
    public void Dispose() => api.StopAsync().Wait();

    static DataManager Datos => DataManager.Instance;

    Dictionary<string, string> Hacer(params string[] acciones)
    {
        foreach (string accion in acciones) escena.Ejecutar(accion);
        return escena.Estado();
    }

    /// <summary>
    /// Each rendered row begins with '\n', so the part before the first '\n' is not a row. For
    /// example, "\n a\n b" splits into three parts, giving 2 rows.
    /// </summary>
    static int Filas(string tabla) => tabla.Split('\n').Length - 1;

    [Fact]
    public void ConsultaUnClientePorRut()
    {
        Hacer("ApiController.ConsultarClienteAPI 12345678-5");
        Assert.Equal("María José Soto", Datos.clienteConsultado.nombre);
        Assert.Contains("RespuestaConsultaCliente: Cliente encontrado", escena.eventos);
    }

    [Fact]
    public void ConsultaLosDatosDeUnaPersonaYDeUnaEmpresa()
    {
        Hacer("ApiController.ConsultarDatosPersona 9876543-3", "ApiController.ConsultarDatosEmpresa 76123456-7");
        Assert.Equal("Los Aromos 45", DataManager.ParticularConsultado.direccion);
        Assert.Equal("Cerrillos", Datos.EmpresaConsultada.direccion.comuna);
        Assert.Contains("RespuestaDatosPersona", escena.eventos);
        Assert.Contains("RespuestaDatosEmpresa", escena.eventos);
    }

    [Fact]
    public void DaDeAltaYModificaClientes()
    {
        Hacer("ApiController.AltaClienteParticular {\"id_rut\":\"15111222-3\",\"nombre\":\"Rosa Díaz\",\"comuna\":\"Ñuñoa\"}",
            "ApiController.AltaClienteEmpresa {\"id_rut\":\"76123456-7\",\"razon_social\":\"Ferretería Andes Ltda\",\"giro\":\"Ferretería\"}",
            "ApiController.ConsultarDatosPersona 15111222-3", "ApiController.ConsultarDatosEmpresa 76123456-7");
        Assert.Equal("Ñuñoa", DataManager.ParticularConsultado.comuna);
        Assert.Equal("Ferretería Andes Ltda", Datos.EmpresaConsultada.razon_social);
        // The first entry is a new RUT and so is created; the second RUT already exists as an
        // empresa and so is modified.
        Assert.Equal(new[] { "Modal: Cliente creado", "Modal: Cliente modificado" }, escena.eventos.Where(e => e.StartsWith("Modal: Cliente")));
        Assert.Equal(2, escena.eventos.Count(e => e == "AltaClientesExitosa"));
    }

    [Fact]
    public void TestURIRegistraElArreglo()
    {
        TextWriter consola = Console.Out;
        var salida = new StringWriter();
        Console.SetOut(salida);
        Hacer("ApiController.TestURI /api/Cliente");
        Console.SetOut(consola);
        Assert.Contains("\"id_rut\":\"9876543-3\"", salida.ToString());
    }

    [Fact]
    public void MuestraElCreditoYSuHistorialPorPaginas()
    {
        var estado = Hacer("ApiController.ConsultarClienteAPI 12345678-5", "VistaClienteCredito.SetActive true");
        Assert.Equal("315000", estado["VistaClienteCredito/CupoDisponible"]);
        Assert.Equal("Particular", estado["VistaClienteCredito/Tipo_Cliente"]);
        Assert.Equal(1.5f, Datos.CreditoClienteConsultado.Interez);
        // Index 11 is the twelfth movement. Its .5 checks decimal parsing under es-CL.
        Assert.Equal(35000.5m, Datos.HistorialCredito[11].Monto);
        // Twelve movements at ten per page give 10 rows on page 1 and 2 on page 2, which page 2
        // then starts at row 11.
        Assert.Equal(10, Filas(estado["VistaClienteCredito/ColumnTransform"]));
        Assert.StartsWith("\n  1 | 08-01-2026 | Boleta 501", estado["VistaClienteCredito/ColumnTransform"]);

        estado = Hacer("VistaClienteCredito.SiguientePagina");
        Assert.Equal("2", estado["VistaClienteCredito/paginaActualText"]);
        Assert.Equal(2, Filas(estado["VistaClienteCredito/ColumnTransform"]));
        Assert.StartsWith("\n  11 |", estado["VistaClienteCredito/ColumnTransform"]);

        estado = Hacer("VistaClienteCredito.PaginaAnterior");
        Assert.Equal(10, Filas(estado["VistaClienteCredito/ColumnTransform"]));
    }

    [Fact]
    public void BloqueaYHabilitaElCredito()
    {
        Hacer("ApiController.ConsultarClienteAPI 12345678-5", "VistaClienteCredito.SetActive true", "VistaClienteCredito.SolicitarAltaCredito");
        Assert.Contains("ModalAdmin", escena.eventos);

        var estado = Hacer("VistaClienteCredito.BajaCredito");
        Assert.Contains("Modal: Crédito bloqueado", escena.eventos);
        Assert.Equal("Bloqueado", estado["VistaClienteCredito/Estado"]);
        // A hidden object is rendered with the " (oculto)" suffix.
        Assert.Equal(" (oculto)", estado["VistaClienteCredito/BotonBajaCredito"]);

        estado = Hacer("VistaClienteCredito.AltaCredito");
        Assert.Equal("Activo", estado["VistaClienteCredito/Estado"]);
    }

    [Fact]
    public void ConsultaUnaPersonaPorRut()
    {
        Hacer("ApiController.ConsultarRutPersona 12345678-5");
        Assert.Equal("Av. Matta 1200", Datos.PersonaConsultada.Direccion.direccion);
        Assert.Contains("RespuestaConsultaPersona: Persona encontrada", escena.eventos);
    }

    [Fact]
    public void ListaCargosYSucursales()
    {
        Hacer("ApiController.ListarCargos", "ApiController.ListarSucursales");
        Assert.Equal(new[] { "Administrador", "Cajero", "Bodeguero" }, Datos.Cargos.Select(c => c.cargo));
        Assert.Equal(new[] { "Casa Matriz", "Sucursal Maipú" }, Datos.Sucursales.Select(s => s.NombreSucursal));
    }

    [Fact]
    public void ListaLosRetirosDelMesDeUnaCaja()
    {
        Hacer("ApiController.TraerRetirosPorMesYCaja 1 1 10 2026");
        Assert.Equal(new[] { 1, 2 }, Datos.retirosDelMes.Select(r => r.Id));
        // 120000.5m only comes out if the amount was parsed with InvariantCulture despite es-CL.
        Assert.Equal(new[] { 150000m, 120000.5m }, Datos.retirosDelMes.Select(r => r.Monto));
        Assert.Contains("RetirosMensualesRecibidos", escena.eventos);
    }

    [Fact]
    public void ListaCreaYRenombraCajas()
    {
        Hacer("ApiController.ActualizarCaja {\"Id\":null,\"NombreCaja\":\"Caja 3\",\"IdSucursal\":1}",
            "ApiController.ActualizarCaja {\"Id\":1,\"NombreCaja\":\"Caja principal\",\"IdSucursal\":1}",
            "ApiController.TraerCajasPorSucursal 1");
        // Renaming id 1 keeps its position, and the new "Caja 3" is appended after the seeded
        // ones.
        Assert.Equal(new[] { "Caja principal", "Caja 2", "Caja 3" }, DataManager.cajasConsultadas.Select(c => c.NombreCaja));
        Assert.Equal(2, escena.eventos.Count(e => e == "CajaModificacionOAltaExitoso"));
    }

    [Fact]
    public void CreaYRenombraCategoriasDeServicio()
    {
        var estado = Hacer("VistaCategoriaServicios.SetActive true",
            "NombreCategoriaNueva_field.SetInput Arriendo", "VistaCategoriaServicios.AgregarCatServicio",
            "CategoriaDropdown.SeleccionarOpcion 3");
        // Selecting option 3, the category just created, copies its name into the edit field.
        Assert.Equal("Arriendo", estado["VistaCategoriaServicios/NombreModificaCategoria_field/input"]);
        estado = Hacer("NombreModificaCategoria_field.SetInput Arriendo de máquinas",
            "VistaCategoriaServicios.ModificarCatServicio", "VistaCategoriaServicios.SetActive false", "VistaCategoriaServicios.SetActive true");
        Assert.Equal("1: Corte de madera, 2: Despacho a domicilio, 3: Arriendo de máquinas", estado["VistaCategoriaServicios/CategoriaDropdown"]);
        Assert.Contains("Modal: Categoría modificada", escena.eventos);
    }

    [Fact]
    public void UnRutDesconocidoLlegaComoError()
    {
        Hacer("ApiController.ConsultarClienteAPI 1-9", "ApiController.ConsultarRutPersona 1-9", "ApiController.ConsultarCreditoPorRut 9876543-3");
        Assert.Null(Datos.clienteConsultado);
        Assert.Null(Datos.CreditoClienteConsultado);
        Assert.Contains("RespuestaConsultaCliente: Cliente no encontrado", escena.eventos);
        // Here the client shows its own text, not the server's error message.
        Assert.Contains("RespuestaConsultaPersona: Persona no registrada", escena.eventos);
        Assert.Contains("Modal: El cliente no tiene crédito", escena.eventos);

        int antes = escena.eventos.Count;
        Hacer("ApiController.ConsultarClienteAPI 11111111-1", "ApiController.ActualizarEstadoCreditoCliente 4 true");
        // Asserts exactly four events in this order, with OffCargaScreen raised before each
        // failure message.
        Assert.Collection(escena.eventos.Skip(antes),
            e => Assert.Equal("OffCargaScreen", e),
            e => Assert.StartsWith("RespuestaConsultaCliente: Error ", e),
            e => Assert.Equal("OffCargaScreen", e),
            e => Assert.StartsWith("Modal: Error al procesar cliente actualizado", e));
    }

    [Fact]
    public void UnServidorDetenidoTerminaEnElCatch()
    {
        // Stopping the server before the request forces a connection failure into the client's
        // catch. That produces "Modal:  Error : ", whose double space comes from the " Error : "
        // prefix.
        api.StopAsync().Wait();
        Hacer("ApiController.ConsultarClienteAPI 12345678-5");
        Assert.Null(Datos.clienteConsultado);
        Assert.Contains(escena.eventos, e => e.StartsWith("Modal:  Error : "));
    }

    [Fact]
    public void ElFormularioDeCategoriasRechazaLoIncompleto()
    {
        Hacer("VistaCategoriaServicios.SetActive true", "VistaCategoriaServicios.AgregarCatServicio", "VistaCategoriaServicios.ModificarCatServicio");
        Assert.Equal(new[] { "Modal: Revisar los siguientes valores :  Nombre Categoria.",
            "Modal: Revisar los siguientes valores :  Debe seleccionar la Categoria a modificar, Nombre Categoria." },
            escena.eventos.Where(e => e.StartsWith("Modal")));
        // Validation blocks both requests, so the two seeded categories remain.
        Assert.Equal(2, Datos.tiposServicios.Count);
    }

    [Fact]
    public void LaPaginacionRespetaSusLimites()
    {
        // The asserts pin the bounds. Going back from page 1 stays on page 1 with indices 0 to 10.
        // Two steps forward stop at page 2 with indices 10 to 12. Zero items give zero pages.
        var paginacion = new Paginacion(12, 10, 1);
        paginacion.PaginaAnterior();
        Assert.Equal((1, true, 0, 10), (paginacion.PaginaActual, paginacion.EsPrimeraPagina(), paginacion.ObtenerIndiceInicio(), paginacion.ObtenerIndiceFinal()));
        paginacion.SiguientePagina();
        paginacion.SiguientePagina();
        Assert.Equal((2, true, 10, 12), (paginacion.PaginaActual, paginacion.EsUltimaPagina(), paginacion.ObtenerIndiceInicio(), paginacion.ObtenerIndiceFinal()));
        Assert.Equal(0, new Paginacion(0, 10, 1).TotalPaginas);
    }

    [Fact]
    public void LosNulosDelServidorQuedanVacios()
    {
        var estado = Hacer("ApiController.ConsultarClienteAPI 76123456-7", "VistaClienteCredito.SetActive true");
        Assert.Null(Datos.clienteConsultado.fecha_baja);
        Assert.Equal("0", estado["VistaClienteCredito/Interez"]);
        Assert.Equal("No hay movimientos de Creditp.", estado["VistaClienteCredito/HistorialCredito_OutText"]);

        estado = Hacer("VistaClienteCredito.SetActive false", "ApiController.ConsultarClienteAPI 12345678-5", "VistaClienteCredito.SetActive true");
        Assert.Null(Datos.HistorialCredito[1].IdDocumento);
        Assert.Null(Datos.HistorialCredito[1].Comentario);
        // Split index 0 is the empty text before the first row, so index 2 is the second row,
        // HistorialCredito[1]. Its null IdDocumento and Comentario render as empty, and the row
        // ends "| Pago | -45000".
        Assert.EndsWith("| Pago | -45000", estado["VistaClienteCredito/ColumnTransform"].Split('\n')[2]);
    }
}
