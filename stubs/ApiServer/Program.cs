// Stand-in of the shop's back-end REST API, which cannot be had here: one route per route of ApiController,
// data in memory seeded from datos.json. Listens on 127.0.0.1:5000 unless --urls says otherwise.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class Servidor
{
    public static void Main(string[] args) => Crear(args).Run();

    public static WebApplication Crear(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5000");
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        JsonNode datos = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "datos.json")));

        JsonArray Lista(string nombre) => datos[nombre].AsArray();
        JsonObject Buscar(string lista, string campo, JsonNode valor) =>
            (JsonObject)Lista(lista).FirstOrDefault(x => valor != null && x[campo]?.ToJsonString() == valor.ToJsonString());
        int NuevoId(string lista, string campo = "id") => Lista(lista).Max(x => (int)x[campo]) + 1;

        // Crea o modifica una persona o empresa por RUT, y su cliente.
        IResult AltaCliente(string lista, JsonObject body, string nombre, int tipoCliente)
        {
            JsonObject existente = Buscar(lista, "id_rut", body["id_rut"]);
            if (existente != null) Lista(lista).Remove(existente);
            Lista(lista).Add(body);
            JsonObject cliente = Buscar("clientes", "id_rut", body["id_rut"]);
            if (cliente == null)
            {
                cliente = new JsonObject { ["id"] = NuevoId("clientes"), ["id_rut"] = body["id_rut"]?.DeepClone(), ["fecha_alta"] = DateTime.Today.ToString("s"),
                    ["estado"] = true, ["posee_credito"] = false, ["id_tipoCliente"] = tipoCliente };
                Lista("clientes").Add(cliente);
            }
            cliente["nombre"] = body[nombre]?.DeepClone();
            cliente["email"] = body["email"]?.DeepClone();
            cliente["telefono_principal"] = body["telefono_principal"]?.DeepClone();
            return Ok(existente == null ? "Cliente creado" : "Cliente modificado", cliente);
        }

        // Crea (id null) o renombra un elemento por su id.
        IResult Guardar(string lista, JsonNode id, JsonObject nuevo, string nombre)
        {
            if (id == null)
            {
                nuevo["id"] = NuevoId(lista);
                Lista(lista).Add(nuevo);
                return Ok(nombre + " creada", nuevo);
            }
            JsonObject existente = Buscar(lista, "id", id);
            if (existente == null) return Error(nombre + " no encontrada");
            foreach (var campo in nuevo.ToList()) existente[campo.Key] = campo.Value?.DeepClone();
            return Ok(nombre + " modificada", existente);
        }

        app.MapPost("/api/Cliente/ConsultaCliente", (JsonObject body) =>
            Buscar("clientes", "id_rut", body["rut"]) is JsonObject c ? Ok("Cliente encontrado", c) : Error("Cliente no encontrado"));
        app.MapPost("/api/Cliente/DataPersona", (JsonObject body) =>
            Buscar("personas", "id_rut", body["rut"]) is JsonObject p ? Ok("Persona encontrada", p) : Error("Persona no encontrada"));
        app.MapPost("/api/Cliente/DataEmpresa", (JsonObject body) =>
            Buscar("empresas", "id_rut", body["rut"]) is JsonObject e ? Ok("Empresa encontrada", e) : Error("Empresa no encontrada"));
        app.MapPost("/api/Cliente/AltaClientePersona", (JsonObject body) => AltaCliente("personas", body, "nombre", 2));
        app.MapPost("/api/Cliente/AltaClienteEmpresa", (JsonObject body) => AltaCliente("empresas", body, "razon_social", 1));
        app.MapGet("/api/Cliente", () => Lista("clientes"));

        app.MapPost("/api/Cliente/ActualizarEstadoCliente", (JsonObject body) =>
        {
            JsonObject cliente = Buscar("clientes", "id", body["idCliente"]);
            if (cliente == null) return Error("Cliente no encontrado");
            bool poseeCredito = (bool)body["poseeCredito"];
            cliente["posee_credito"] = poseeCredito;
            return Ok(poseeCredito ? "Crédito habilitado" : "Crédito bloqueado", cliente);
        });

        app.MapPost("/api/Credito/ConsultarCreditoCliente", (JsonObject body) =>
        {
            JsonObject cliente = Buscar("clientes", "id_rut", body["rut"]);
            if (cliente == null) return Error("Cliente no encontrado");
            JsonObject credito = Buscar("creditos", "id_credito", cliente["id_credito"]);
            if (credito == null) return Error("El cliente no tiene crédito");
            var respuesta = (JsonObject)credito.DeepClone();
            respuesta["rut_persona"] = cliente["id_rut"]?.DeepClone();
            respuesta["nombre_completo"] = cliente["nombre"]?.DeepClone();
            respuesta["id_cliente"] = cliente["id"]?.DeepClone();
            foreach (string campo in new[] { "fecha_alta", "fecha_baja", "estado", "posee_credito", "id_tipoCliente" })
                respuesta["cliente_" + campo] = cliente[campo]?.DeepClone();
            return Ok("Crédito encontrado", respuesta);
        });

        app.MapPost("/api/Credito/ConsultarHistorialCredito", (JsonObject body) =>
            Buscar("creditos", "id_credito", body["idCredito"]) == null
                ? Error("Crédito no encontrado")
                : Ok("Historial encontrado", new JsonArray(Lista("movimientos")
                    .Where(m => (int)m["id_credito"] == (int)body["idCredito"]).Select(m => m.DeepClone()).ToArray())));

        app.MapPost("/api/Persona/ConsultaPersona", (JsonObject body) =>
        {
            JsonObject p = Buscar("personas", "id_rut", body["rut"]);
            if (p == null) return Error("Persona no encontrada");
            return Ok("Persona encontrada", new JsonObject
            {
                ["rut_persona"] = p["id_rut"]?.DeepClone(),
                ["nombre_completo"] = p["nombre"]?.DeepClone(),
                ["fecha_nacimiento"] = p["fecha_nacimiento"]?.DeepClone(),
                ["direccion"] = new JsonObject { ["direccion"] = p["direccion"]?.DeepClone(), ["comuna"] = p["comuna"]?.DeepClone(), ["ciudad"] = p["ciudad"]?.DeepClone() },
                ["contacto"] = new JsonObject { ["telefono_principal"] = p["telefono_principal"]?.DeepClone(), ["telefono_secundario"] = p["telefono_secundario"]?.DeepClone(), ["email"] = p["email"]?.DeepClone() }
            });
        });

        app.MapGet("/api/Cargo/GetCargos", () => Ok("Cargos", Lista("cargos")));
        app.MapGet("/api/Sucursal/GetSucursales", () => Ok("Sucursales", Lista("sucursales")));
        app.MapGet("/api/TipoServicio/GetTiposServicio", () => Ok("Categorías", Lista("tiposServicio")));

        app.MapPost("/api/Caja/GetCajasPorSucursal", (JsonObject body) =>
            Buscar("sucursales", "id", body["IdSucursal"]) == null
                ? Error("Sucursal no encontrada")
                : Ok("Cajas", new JsonArray(Lista("cajas").Where(c => (int)c["idSucursal"] == (int)body["IdSucursal"]).Select(c => c.DeepClone()).ToArray())));

        app.MapPost("/api/Caja/AltaCaja", (JsonObject body) =>
            Buscar("sucursales", "id", body["IdSucursal"]) == null
                ? Error("Sucursal no encontrada")
                : Guardar("cajas", body["Id"], new JsonObject { ["nombreCaja"] = body["NombreCaja"]?.DeepClone(), ["idSucursal"] = body["IdSucursal"]?.DeepClone() }, "Caja"));

        app.MapPost("/api/Retiro/GetRetirosMesCaja", (JsonObject body) =>
        {
            JsonObject caja = Buscar("cajas", "id", body["IdCaja"]);
            if (caja == null || (int)caja["idSucursal"] != (int)body["IdSucursal"]) return Error("Caja no encontrada en la sucursal");
            return Ok("Retiros", new JsonArray(Lista("retiros").Where(r => (int)r["idCaja"] == (int)body["IdCaja"]
                && DateTime.Parse((string)r["fecha"]) is DateTime fecha && fecha.Month == (int)body["Mes"] && fecha.Year == (int)body["Anio"])
                .Select(r => r.DeepClone()).ToArray()));
        });

        app.MapPost("/api/TipoServicio/AltaTipoServicio", (JsonObject body) =>
            Guardar("tiposServicio", body["Id"], new JsonObject { ["tipoServicioNombre"] = body["TipoServicioNombre"]?.DeepClone() }, "Categoría"));

        return app;
    }

    static IResult Ok(string mensaje, JsonNode objeto) =>
        Results.Json(new JsonObject { ["success"] = true, ["mensaje"] = mensaje, ["objetoGenerico"] = objeto.DeepClone() });

    static IResult Error(string error) => Results.Json(new JsonObject { ["success"] = false, ["error"] = error });
}
