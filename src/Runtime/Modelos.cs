/*
 * Declares the plain records the program passes around: public fields only and no behaviour, so
 * Newtonsoft.Json reads and writes them field by field. Estado does this when it prints
 * DataManager's contents, and Ejecutar does it when it builds an argument from JSON.
 */
using System;

/// <summary>
/// Values start at 1, so an int type field left at its default 0 names no member.
/// </summary>
public enum tipo_cliente
{
    Empresa = 1,
    Particular = 2,
    Colaborador = 3
}

public class Cliente
{
    public int id;
    public string id_rut;
    public string nombre;
    public DateTime fecha_alta;
    /// <summary>
    /// Nullable, unlike fecha_alta, so a missing date stays null rather than becoming
    /// DateTime.MinValue.
    /// </summary>
    public DateTime? fecha_baja;
    public bool estado;
    public bool posee_credito;
    public int id_credito;
    public int id_tipoCliente;
    public string email;
    public string telefono_principal;
    /// <summary>
    /// Refers to address and contact by number, whereas Empresa and Persona hold Direccion and
    /// Contacto objects.
    /// </summary>
    public int id_direccion;
    public int id_contacto;
}

public class CredencialesCliente
{
    public string rut;
}

public class ConsultaPersonaViewModel
{
    public string rut;
}

public class Direccion
{
    public string direccion;
    public string comuna;
    public string ciudad;
}

public class Contacto
{
    public string telefono_principal;
    public string telefono_secundario;
    public string email;
}

public class Empresa
{
    public string rut_empresa;
    public string razon_social;
    public string giro;
    public Direccion direccion;
    public Contacto contacto;
}

public class Persona
{
    public string rut_persona;
    public string nombre_completo;
    public DateTime fecha_nacimiento;
    /// <summary>
    /// Capitalised, unlike Empresa's direccion and contacto; Newtonsoft matches a JSON key to
    /// either regardless of case when reading, but writes the names as declared.
    /// </summary>
    public Direccion Direccion;
    public Contacto Contacto;
}

public class DatosParticular
{
    public string id_rut;
    public string nombre;
    public DateTime fecha_nacimiento;
    /// <summary>
    /// Address and contact come as flat strings here and in ClienteEmpresa, not as the nested
    /// objects of Empresa and Persona.
    /// </summary>
    public string direccion;
    public string comuna;
    public string ciudad;
    public string telefono_principal;
    public string telefono_secundario;
    public string email;
}

/// <summary>Alta o modificación de un cliente particular: los datos que DataPersona devuelve.</summary>
public class ClienteParticular : DatosParticular
{
}

/// <summary>Alta o modificación de un cliente empresa: los datos que DataEmpresa devuelve.</summary>
public class ClienteEmpresa
{
    public string id_rut;
    public string razon_social;
    public string giro;
    public string direccion;
    public string comuna;
    public string ciudad;
    public string telefono_principal;
    public string telefono_secundario;
    public string email;
}

public class CreditoCliente
{
    public string RutPersona;
    public string NombreCompleto;
    public int IdCliente;
    public DateTime ClienteFechaAlta;
    public DateTime? ClienteFechaBaja;
    public bool ClienteEstado;
    public bool ClientePoseeCredito;
    public int ClienteIdTipoCliente;
    public int IdCredito;
    public decimal Cupo;
    public decimal CupoUtilizado;
    public decimal VencimientoPeriodo;
    public DateTime? CreditoFechaAlta;
    public DateTime? CreditoFechaBaja;
    public DateTime? CreditoFechaModificacion;
    public int DiaPago;
    /// <summary>
    /// A binary float, unlike the decimal amounts, so a value such as 1.1 is held as about
    /// 1.10000002.
    /// </summary>
    public float? Interez;
}

public class HistorialCreditoResult
{
    public int Id;
    public DateTime Fecha;
    public decimal Monto;
    public int IdTipoMovimiento;
    public string TipoMovimientoNombre;
    public int IdCredito;
    /// <summary>
    /// Nullable, while FilaHistorialCredito.SetIdDocumento takes a plain int, so a null has to be
    /// settled before it reaches a row.
    /// </summary>
    public int? IdDocumento;
    public int IdCajero;
    public string CajeroNombre;
    public string Comentario;
    public int IdSucursal;
    public string SucursalNombre;
}

public class Cargo
{
    public int id;
    public string cargo;
}

public class RetirosPorMesYCajaRequest
{
    public int IdSucursal;
    public int IdCaja;
    /// <summary>
    /// Mes and Anio are plain ints with no range check here.
    /// </summary>
    public int Mes;
    public int Anio;
}

public class RetiroResultViewModel
{
    public int Id;
    public DateTime Fecha;
    public decimal Monto;
    public string Comentario;
    public string CajeroNombre;
}

public class IdSucursalViewModel
{
    public int IdSucursal;
}

public class Sucursal
{
    public int Id;
    public string NombreSucursal;
}

public class Caja
{
    public int Id;
    public string NombreCaja;
    public int IdSucursal;
}

/// <summary>Alta (Id null) o cambio de nombre de una caja.</summary>
public class CajaViewModel
{
    public int? Id;
    public string NombreCaja;
    public int IdSucursal;
}

public class TipoServicio
{
    public int Id;
    public string TipoServicioNombre;
}

public class AltaModificarTipoServicioViewModel
{
    public int? Id;
    public string TipoServicioNombre;
}
