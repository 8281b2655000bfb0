// Stand-in for the fingerprint reader's library (FingerReader: FingerPrintReader and its exception), which cannot be
// had here. It behaves as a machine with no reader attached: opening the device fails with
// FigerPrintDeviceInicialitationException, which is how its callers (login, clock-in) learn that there is no reader.
using System;

namespace FingerReader
{
    /// <summary>
    /// El lector de huellas: se abre, se leen huellas (minucias) y se libera.
    /// </summary>
    public static class FingerPrintReader
    {
        /// <summary>
        /// Abre el lector. Sin lector conectado lanza FigerPrintDeviceInicialitationException.
        /// </summary>
        public static void InitializeDevice()
        {
            throw new FigerPrintDeviceInicialitationException("No hay un lector de huellas conectado.");
        }

        /// <summary>
        /// Las minucias de la huella apoyada en el lector, o null si no hay ninguna (sin lector, nunca la hay).
        /// </summary>
        public static byte[] ReadFingerFromDevice()
        {
            return null;
        }

        /// <summary>
        /// Libera el lector (sin lector abierto no hay nada que liberar).
        /// </summary>
        public static void ReleaseDevice(bool esperar = true)
        {
        }
    }

    /// <summary>
    /// No se pudo abrir el lector de huellas (no hay ninguno conectado).
    /// </summary>
    public class FigerPrintDeviceInicialitationException : Exception
    {
        public FigerPrintDeviceInicialitationException(string message)
            : base(message)
        {
        }
    }
}
