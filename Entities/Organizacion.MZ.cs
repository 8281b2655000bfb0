using System;
using System.Collections.Generic;
using System.Globalization;
using MileLio.Commons.Interfaces;

namespace IPoint.Entities
{
    public class TipoEmpleado : DescriptionableEntity
    {
        public bool PuedeSerVendedorFactura { get; set; }
        /// <summary>Los empleados de este tipo marcan entrada y salida (control horario).</summary>
        public bool HabilitadoControlHorario { get; set; }
    }

    /// <summary>Empleado asignado a la sucursal con un tipo de empleado fijo.</summary>
    public class SucursalEmpleadosFijos : Entity
    {
        public Sucursal Sucursal { get; set; }
        public Empleado Empleado { get; set; }
        public TipoEmpleado TipoEmpleado { get; set; }
    }

    /// <summary>Excepción: el empleado trabaja en la sucursal con otro tipo de empleado durante una vigencia.</summary>
    public class SucursalEmpleadosVar : Entity
    {
        public Sucursal Sucursal { get; set; }
        public Empleado Empleado { get; set; }
        public TipoEmpleado TipoEmpleado { get; set; }
        public DateTime VigenciaDesde { get; set; }
        public DateTime? VigenciaHasta { get; set; }
        public string Comentarios { get; set; }
    }

    /// <summary>Rol de seguridad (p. ej. los roles que pueden autorizar un tipo de documento).</summary>
    public class Rol : DescriptionableEntity
    {
    }

    /// <summary>Un rol que tiene un usuario, en una sucursal o en todas (Sucursal null).</summary>
    public class UsuarioRol : Entity
    {
        public Usuario Usuario { get; set; }
        public Rol Rol { get; set; }
        public Sucursal Sucursal { get; set; }
    }

    /// <summary>Fila de la búsqueda de usuarios.</summary>
    public class UsuarioSelectionData : EntitySelectionData
    {
        public int IDUsuario { get; set; }
        public string NombreUsuario { get; set; }
    }

    /// <summary>Definición de un parámetro del sistema (código de ParametrosCodes).</summary>
    public class Parametro : Entity
    {
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        /// <summary>Los valores del parámetro en cada ámbito (los carga el BL).</summary>
        public List<ParametroInst> Instancias { get; set; }
    }

    /// <summary>Valor de una lista de valores (LOV) de un parámetro.</summary>
    public class ParametroValor : Entity
    {
        public Parametro Parametro { get; set; }
        public string Codigo { get; set; }
        public string Valor { get; set; }
    }

    /// <summary>
    /// Valor de un parámetro en un ámbito: la empresa (Sucursal y POS null), una sucursal o un POS.
    /// Los parámetros simples guardan su valor en ValorPrimitivo; los de lista, en Valor.
    /// </summary>
    public class ParametroInst : Entity
    {
        public Parametro Parametro { get; set; }
        public Sucursal Sucursal { get; set; }
        public POS POS { get; set; }
        public string ValorPrimitivo { get; set; }
        public ParametroValor Valor { get; set; }

        public string GetString()
        {
            return ValorPrimitivo;
        }

        public int GetInt()
        {
            return string.IsNullOrWhiteSpace(ValorPrimitivo) ? 0 : int.Parse(ValorPrimitivo.Trim(), CultureInfo.InvariantCulture);
        }

        public decimal GetDecimal()
        {
            return string.IsNullOrWhiteSpace(ValorPrimitivo) ? 0m : decimal.Parse(ValorPrimitivo.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        public bool GetBoolean()
        {
            if (string.IsNullOrWhiteSpace(ValorPrimitivo))
                return false;
            string valor = ValorPrimitivo.Trim().ToUpperInvariant();
            return valor == "1" || valor == "TRUE" || valor == "S" || valor == "SI" || valor == "SÍ" || valor == "Y" || valor == "YES";
        }

        public ParametroValor GetLOV()
        {
            return Valor;
        }

        /// <summary>La fecha del valor (yyyy-MM-dd o dd/MM/yyyy); null si no tiene.</summary>
        public DateTime? GetDate()
        {
            DateTime fecha;
            return !string.IsNullOrWhiteSpace(ValorPrimitivo) && DateTime.TryParseExact(ValorPrimitivo.Trim(), new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "dd/MM/yyyy" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out fecha) ? fecha : (DateTime?)null;
        }

        /// <summary>El ID de la entidad que el parámetro nombra (null si no tiene valor).</summary>
        public long? GetIDEntidad()
        {
            return string.IsNullOrWhiteSpace(ValorPrimitivo) ? (long?)null : long.Parse(ValorPrimitivo.Trim(), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Variable de negocio (p. ej. de las reglas de comisiones) con su valor.</summary>
    public class VariableNegocio : Entity
    {
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string Valor { get; set; }
        public DateTime? VigenciaDesde { get; set; }
        public DateTime? VigenciaHasta { get; set; }
    }

    /// <summary>Configuración del correo saliente (se arma con los parámetros MAIL_CONFIG_*).</summary>
    public class MailConfig
    {
        public const string IPointNotificationsAddress = "notificaciones@ralbefen.example";

        public string Address { get; set; }
        public string FromDisplayName { get; set; }
        public string Password { get; set; }
        public string SMTPServer { get; set; }
        public int SMTPPort { get; set; }
        public bool SSL { get; set; }

        /// <summary>Lanza una excepción si a la configuración le falta un dato para enviar correo.</summary>
        public void ValidateConfig()
        {
            if (string.IsNullOrWhiteSpace(Address))
                throw new InvalidOperationException("Falta la dirección de correo del remitente.");
            if (string.IsNullOrWhiteSpace(SMTPServer))
                throw new InvalidOperationException("Falta el servidor SMTP.");
            if (SMTPPort <= 0 || SMTPPort > 65535)
                throw new InvalidOperationException("El puerto SMTP no es válido.");
        }

        /// <summary>
        /// La configuración del servidor de notificaciones del producto, para cuando la propia falla: el servidor SMTP es el
        /// de la propiedad de la aplicación ServidorSMTPNotificaciones (por defecto, el de esta máquina).
        /// </summary>
        public static MailConfig CreateIPointNotificationsConfig()
        {
            return new MailConfig
            {
                Address = IPointNotificationsAddress,
                FromDisplayName = "I-POINT Notificaciones",
                SMTPServer = MileLio.Commons.Utils.PropertiesManager.GetApplicationProperty("ServidorSMTPNotificaciones") ?? "localhost",
                SMTPPort = 587,
                SSL = true
            };
        }
    }

    /// <summary>Fila de la bandeja de notificaciones.</summary>
    public class NotificacionSelectionData : EntitySelectionData
    {
        public DateTime Fecha { get; set; }
        public string Asunto { get; set; }
        public string Mensaje { get; set; }
        public bool Leida { get; set; }
    }
}
