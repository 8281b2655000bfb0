using IPoint.Entities;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Mail;

namespace IPoint.Common.Utils
{
    /// <summary>
    /// El envío de correo: por el servidor SMTP que dice la configuración (parámetros MAIL_CONFIG_*), en segundo plano.
    /// Los adjuntos que se generan para enviar quedan en la carpeta de correos, que se limpia al cerrar.
    /// </summary>
    public static class MailUtils
    {
        public const string DireccionSoporte = "soporte@soporte-ventas.example";

        /// <summary>Lo que se hace al terminar un envío en segundo plano.</summary>
        public delegate void AsyncMailSendCompleted(AsyncCompletedEventArgs e);

        /// <summary>La carpeta donde se generan los adjuntos de los correos.</summary>
        public static string CarpetaMails
        {
            get { return Path.Combine(PropertiesManager.Carpeta, "MailsToSend"); }
        }

        /// <summary>Envía el correo en segundo plano con el archivo filesPaths adjunto (si hay); alTerminar recibe el resultado (Error si falló).</summary>
        public static void SendMail(MailConfig config, string destinatario, string asunto, string cuerpo, bool esHtml = false, string filesPaths = null, Action<AsyncCompletedEventArgs> alTerminar = null)
        {
            SendMailWithMultipleAttachments(config, destinatario, asunto, cuerpo, esHtml, new List<string> { filesPaths }, alTerminar == null ? null : new AsyncMailSendCompleted(alTerminar));
        }

        /// <summary>
        /// Envía el correo en segundo plano a los destinatarios (separados por ';') con los adjuntos dados.
        /// </summary>
        public static void SendMailWithMultipleAttachments(MailConfig config, string destinatarios, string asunto, string cuerpo, bool esHtml, List<string> adjuntos, AsyncMailSendCompleted alTerminar)
        {
            var mensaje = CrearCorreo(config, destinatarios, asunto, cuerpo, esHtml, adjuntos);
            var cliente = CrearClienteSmtp(config);
            cliente.SendCompleted += (s, e) =>
            {
                mensaje.Dispose();
                cliente.Dispose();
                if (e.Error != null)
                    LogHelper.LogUnhandledException(e.Error, "Error al enviar correo a " + destinatarios);
                if (alTerminar != null)
                    alTerminar(e);
            };
            cliente.SendAsync(mensaje, null);
        }

        /// <summary>Envía el correo y espera al servidor: un error llega a quien llama.</summary>
        public static void EnviarCorreo(MailConfig config, string destinatarios, string asunto, string cuerpo, bool esHtml, IEnumerable<string> adjuntos)
        {
            using (var mensaje = CrearCorreo(config, destinatarios, asunto, cuerpo, esHtml, adjuntos))
            using (var cliente = CrearClienteSmtp(config))
                cliente.Send(mensaje);
        }

        static MailMessage CrearCorreo(MailConfig config, string destinatarios, string asunto, string cuerpo, bool esHtml, IEnumerable<string> adjuntos)
        {
            config.ValidateConfig();
            var mensaje = new MailMessage { From = new MailAddress(config.Address, config.FromDisplayName ?? config.Address), Subject = asunto, Body = cuerpo, IsBodyHtml = esHtml };
            foreach (string destinatario in (destinatarios ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                mensaje.To.Add(new MailAddress(destinatario.Trim()));
            if (mensaje.To.Count == 0)
                throw new MileLio.Commons.Exceptions.BusinessException("Ingrese el correo del destinatario.", MileLio.Commons.Exceptions.ExceptionType.Validation);
            foreach (string adjunto in adjuntos ?? new List<string>())
                if (!string.IsNullOrWhiteSpace(adjunto))
                    mensaje.Attachments.Add(new Attachment(adjunto));
            return mensaje;
        }

        static SmtpClient CrearClienteSmtp(MailConfig config)
        {
            var cliente = new SmtpClient(config.SMTPServer, config.SMTPPort) { EnableSsl = config.SSL };
            if (!string.IsNullOrEmpty(config.Password))
                cliente.Credentials = new NetworkCredential(config.Address, config.Password);
            return cliente;
        }

        /// <summary>
        /// Informa a soporte (por el servidor de notificaciones del producto). Los avisos se envían cuando la propiedad
        /// EnviarMailsSoporte de la aplicación está activa; los forzados (forceSend: errores que soporte debe ver), siempre.
        /// </summary>
        public static void SendMailToSupport(string detalle, string asunto, bool forceSend = false)
        {
            if (!forceSend && !string.Equals(PropertiesManager.GetApplicationProperty("EnviarMailsSoporte"), "true", StringComparison.OrdinalIgnoreCase))
                return;
            SendMail(MailConfig.CreateIPointNotificationsConfig(), DireccionSoporte, asunto, detalle, false);
        }

        /// <summary>Borra los adjuntos generados para los correos.</summary>
        public static void LimpiarMailsFolder()
        {
            if (Directory.Exists(CarpetaMails))
                foreach (string archivo in Directory.GetFiles(CarpetaMails))
                    try { File.Delete(archivo); } catch (IOException) { }
        }
    }
}
