/*
 * Installs or upgrades the electronic invoicing signer in RutaInstalacion on a background worker,
 * and closes the window when that work ends. The constructor reads the connection string, the
 * synchronization URL (with any trailing slash removed) and the company ID from installation
 * parameters. InstalarFirmadorEFactura compares the version file in the install folder with
 * CURRENT_EFACTURA_VERSION. If the installed version is older, it kills the running signer, moves
 * the old folder to a backup and unpacks the bundled zip. It then writes the client config, the
 * WCF config and a starter batch file from templates beside the executable whenever those files
 * are missing or an upgrade happened. The signer is restarted only if a running process was
 * killed. On completion, worker errors are rethrown and the written version is checked.
 */
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;

using System.Text;
using System.Threading;
using System.Windows;
using IPoint.Entities;

namespace RalbeFen.Misc
{
    public partial class InstaladorFirmadorEFactura
    {
        /// <summary>
        /// Created anew on each ComenenzarInstalacion call.
        /// </summary>
        BackgroundWorker BackgroundExtracting;

        public string RutaInstalacion { get; set; }

        public string EFacturaConnString { get; set; }

        public string EFacturaURLServidorSincronizacion { get; set; }

        #region Constructores
        
        /// <summary>
        /// Null parameters leave the matching properties at their defaults. An empty install path
        /// later makes the installation a no-op.
        /// </summary>
        public InstaladorFirmadorEFactura(string directorioInstalacionFirmaElectronica, ParametroInst eFacturaConnectionString, ParametroInst urlServidorSincronizacion, ParametroInst IDEmpresaCFE)
        {
            this.RutaInstalacion = directorioInstalacionFirmaElectronica;
           
            if (eFacturaConnectionString != null)
                this.EFacturaConnString = eFacturaConnectionString.GetString();

            if (urlServidorSincronizacion != null)
                this.EFacturaURLServidorSincronizacion = urlServidorSincronizacion.GetString();

            if (IDEmpresaCFE != null)
                this.IDEmpresaCFE = IDEmpresaCFE.GetInt();

            // Only one trailing slash is removed, so a value ending in "/sync/" becomes "/sync"
            // before it replaces the WCF placeholder.
            if (!StringUtils.IsNullOrWhiteSpace(EFacturaURLServidorSincronizacion) && EFacturaURLServidorSincronizacion.EndsWith("/"))
                EFacturaURLServidorSincronizacion = EFacturaURLServidorSincronizacion.Substring(0, EFacturaURLServidorSincronizacion.Length - 1);


            InitializeComponent();
            
        }

        

        #endregion

        #region Métodos

        const string REPLACE_WFC_CONFIG = "REPLACE_URL_WEBSERVICE";
        const string REPLACE_CONFIG = "REPLACE_CONNECTION_STRING";
        const string EFACTURA_BIN_ZIP = "eFacturaBIN.zip";
        const string VERSION_FILE_NAME = "eFacturaVER.TXT";

        #region Instalador Efactura / Firmador

        /// <summary>
        /// Written to the version file after extraction. Any installed version below this triggers
        /// the upgrade path.
        /// </summary>
        public const int CURRENT_EFACTURA_VERSION = 6;
        public const string EFACTURA_FOLDER = "eFacturaInstall";

        private void InstalarFirmadorEFactura()
        {

            //obtenemos los paramentros necesarios para la instalación y la ruta donde se encuentra presente el archivo 

            if (StringUtils.IsNullOrWhiteSpace(RutaInstalacion))
                return;

            // An empty install path has already returned above. The zip and templates are read
            // from EFACTURA_FOLDER beside the running executable.
            string ModuleDirectory = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string ZipFile = Path.Combine(ModuleDirectory, EFACTURA_FOLDER, EFACTURA_BIN_ZIP);

            //Obtenemos la versión que está instalada de Firmador 
            int VersionActual = GetVersionInstalada();
            // True only when a running signer was killed, which decides the restart at the end.
            bool SeActualizoElApp = false;
            //compara las dos versiones y actualiza si corresponde 
            bool ActualizarFirmador = VersionActual < CURRENT_EFACTURA_VERSION;

            // A missing version file reads as 0, and 0 < 6, so a first install takes this branch.
            if (ActualizarFirmador)
            {
                // The process is stopped before its folder is moved and replaced.
                SeActualizoElApp = MatarProcesoDemonioFirmador();
                ExtractZipFirmador(ZipFile, RutaInstalacion);                
            }

            // Template files; the installed copies below are written over from them.
            string FileClient = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), EFACTURA_FOLDER, "TEMPClient.exe.Config");
            string FileWCFClient = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), EFACTURA_FOLDER, "TEMPWCFClient.Config");

            string NewFileClient = Path.Combine(RutaInstalacion, "Client.exe.Config");
            string NewFileWCFClient = Path.Combine(RutaInstalacion, "WCFClient.Config");
            string NewFileStarterBat = Path.Combine(RutaInstalacion, "IniciarDemonioFirmador.bat");


            // These checks run after any extraction, so an upgrade may already have replaced the
            // folder before a missing parameter throws.
            if (StringUtils.IsNullOrWhiteSpace(EFacturaConnString))
                throw new BusinessException("No se configuró el parámetro de Facturación Electrónica: Base de Datos - Connection String");

            if (StringUtils.IsNullOrWhiteSpace(EFacturaURLServidorSincronizacion))
                throw new BusinessException("No se configuró el parámetro de Facturación Electrónica: URL Servidor de Sincronización");

            // Both operands are plain booleans, so the non-short-circuit | gives the same result
            // as ||. Either a missing file or an upgrade rewrites it.
            if (!File.Exists(NewFileClient) | ActualizarFirmador)
            {
                
                CreateClientConfig(FileClient, NewFileClient);

            }

            //-----------------------------------

            if (!File.Exists(NewFileWCFClient) | ActualizarFirmador)
            {
                // The template is copied over first, and the placeholder is then replaced in the
                // copied file.
                File.Copy(FileWCFClient, NewFileWCFClient, true);

                string WCFText = File.ReadAllText(NewFileWCFClient);
                WCFText = WCFText.Replace(REPLACE_WFC_CONFIG, EFacturaURLServidorSincronizacion);
                File.WriteAllText(NewFileWCFClient, WCFText);
            }
            
            //-----------------------------------
           
            if (!File.Exists(NewFileStarterBat) | ActualizarFirmador)
            {
                string rutaFirmador = Path.Combine(RutaInstalacion, "agentodosCFE.exe");

                int port = 200;
                string rut = SessionManager.GetInstance().Empresa.NroRegImpositivo;
                // Produces the quoted signer path, then the company's tax registration number,
                // then 200, separated by spaces.
                string command = string.Format("\"{0}\" {1} {2}", rutaFirmador, rut, port);

                // Overwrites any existing batch file.
                File.WriteAllText(NewFileStarterBat, command);

            }

            //-----------------------------------

            if(SeActualizoElApp)
            {
                // Runs the batch file without a window. A signer that was not running before the
                // upgrade is not started here.
                Process OpenFirmador = new Process()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = NewFileStarterBat,
                        UseShellExecute = false,
                        RedirectStandardOutput = false,
                        CreateNoWindow = true
                    }
                };
                OpenFirmador.Start();
            }
        }
       

        /// <summary>
        /// Stops only the first process found with this name. Returns true if one existed and was
        /// killed.
        /// </summary>
        private bool MatarProcesoDemonioFirmador()
        {
            var processName = "agentodoscfe";
            var demonioFirmador = Process.GetProcessesByName(processName).FirstOrDefault();
            if (demonioFirmador != null)
            {
                demonioFirmador.Kill();
                // After Kill and WaitForExit, the loop keeps polling HasExited every two seconds
                // until the process reports exit.
                demonioFirmador.WaitForExit();
                // agregamos estos dos motodos de espera de 2 segundos para esperar que bara el bat y comprobar que el demonio murio
                Thread.Sleep(2000);
                while (!demonioFirmador.HasExited)
                    Thread.Sleep(2000);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Copies the template, then rewrites it line by line. Lines containing a known key are
        /// replaced by a fresh add element whose value comes from the parsed connection string; all
        /// other lines are kept.
        /// </summary>
        private void CreateClientConfig(string fileClient, string newFileClient)
        {
            File.Copy(fileClient, newFileClient, true);

            // A malformed connection string throws here, before the copied file is rewritten.
            SqlConnectionStringBuilder Connection = new SqlConnectionStringBuilder(EFacturaConnString);

            // All lines are read before the writer opens, because the writer truncates the same
            // file.
            string[] lines = System.IO.File.ReadAllLines(newFileClient);
            using (StreamWriter writer = new StreamWriter(newFileClient)) //save to new file
            {
                int lineNumber = 1;
                foreach (string line in lines)
                {
                    //modifying line
                    if (line.Contains("Connection-Default-Datasource"))
                    {
                        string DataSource = Connection.DataSource;
                        // A data source that matches the checked host is written as an explanatory
                        // message in place of the server name.
                        if (DataSource.Contains("brilania.com"))
                            DataSource = "Connection String conectado al servidor principal de Brilania. No se puede instalar un firmador distribuido a este servidor";

                        writer.WriteLine(StringUtils.FormatString("    <add  key=\"Connection-Default-Datasource\" value=\"{0}\"/>", DataSource));
                    }
                    else if (line.Contains("Connection-Default-User"))
                    {
                        writer.WriteLine(StringUtils.FormatString("    <add  key=\"Connection-Default-User\" value=\"{0}\"/>", Connection.UserID));
                    }
                    else if (line.Contains("Connection-Default-Password"))
                    {
                        writer.WriteLine(StringUtils.FormatString("    <add  key=\"Connection-Default-Password\" value=\"{0}\"/>", Connection.Password));
                    }
                    else if (line.Contains("Connection-Default-DB") && !line.Contains("Connection-Default-DBMS"))
                    {
                        writer.WriteLine(StringUtils.FormatString("    <add  key=\"Connection-Default-DB\" value=\"{0}\"/>", Connection.InitialCatalog));
                    }
                    else if (line.Contains("Connection-Default-Opts"))
                    {
                        // The boolean is written as True or False inside the options value.
                        writer.WriteLine(StringUtils.FormatString("    <add  key=\"Connection-Default-Opts\" value=\"Integrated Security = {0};\" />", Connection.IntegratedSecurity));
                    }
                    else
                    {
                        // lineNumber - 1 is the current line's index, so this writes the line
                        // unchanged.
                        writer.WriteLine(lines[lineNumber - 1]);
                    }

                    lineNumber++;
                }
            }
        }

        /// <summary>
        /// Returns 0 when there is no install path or no version file. Content that is not numeric
        /// makes Int32.Parse throw.
        /// </summary>
        private int GetVersionInstalada()
        {
            if (StringUtils.IsNullOrWhiteSpace(RutaInstalacion))
                return 0;

            string archivoVersion = Path.Combine(RutaInstalacion, VERSION_FILE_NAME);

            int version = 0;
            if (File.Exists(archivoVersion))
            {
                version = Int32.Parse(File.ReadAllText(archivoVersion));
            }
            return version;
        }

        /// <summary>
        /// The existing folder is renamed after the previous version. With version 6, "Firmador\"
        /// becomes "Firmador_5_back", or "Firmador_5_back0", "Firmador_5_back00" when those names
        /// are taken.
        /// </summary>
        private void ExtractZipFirmador(string zipToDecompress, string folderToDecompress)
        {
            // se deja una copia de la Version anterior, por las dudas 
            if (Directory.Exists(folderToDecompress))
            {
                
                // Trimming separators makes the suffix attach to the folder name itself.
                folderToDecompress = folderToDecompress.TrimEnd(new char[] { '\\', '/' });
                var newName = folderToDecompress + "_" + (CURRENT_EFACTURA_VERSION - 1) + "_back";
                while (Directory.Exists(newName)) //Duplicate folder name
                {
                    newName = newName + "0";
                }
                Directory.Move(folderToDecompress, newName);
            }
            // The folder path no longer exists when the zip is unpacked into it.
            ZipHelper.DecompressFile(zipToDecompress, folderToDecompress);

            string newVersion = CURRENT_EFACTURA_VERSION.ToString();
            // The version file is written last, so a failed extraction leaves no current version
            // and the next run retries the upgrade.
            System.IO.File.WriteAllText(Path.Combine(RutaInstalacion, VERSION_FILE_NAME), newVersion);
        }

        #endregion

        #region BGWorker

        /// <summary>
        /// The install runs off the UI thread; closing and error checks happen in the completed
        /// handler.
        /// </summary>
        internal void ComenenzarInstalacion()
        {
            BackgroundExtracting = new BackgroundWorker();
            BackgroundExtracting.DoWork += new DoWorkEventHandler(BackgroundExtracting_DoWork);
            BackgroundExtracting.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundExtracting_RunWorkerCompleted);
            BackgroundExtracting.RunWorkerAsync();
        }


        private void BackgroundExtracting_DoWork(object sender, DoWorkEventArgs e)
        {
            // The name is set only if the thread has none, since a thread's name can be assigned
            // once.
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "BackgroundExtractingWorker";
            
            InstalarFirmadorEFactura();
        }

        private void BackgroundExtracting_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The window closes first, so errors surface after it is gone.
            Close();

            // Rethrows the worker's exception, including the missing-parameter BusinessExceptions.
            if (e.Error != null)
                throw e.Error;

            //Obtenemos la versión que está instalada de Firmador 
            int VersionActual = GetVersionInstalada();

            // Version 0 means nothing was installed, for example with an empty path, and is not
            // reported as a failure.
            if (VersionActual != 0 && VersionActual != (CURRENT_EFACTURA_VERSION))
                throw new ErrorDeProgramacionException(StringUtils.FormatString("Error al Instalar la versión {0} del Firmador Electrónico. Es posible que no pueda emitir facturas desde este equipo.", CURRENT_EFACTURA_VERSION));

        }


       

        #endregion
        /// <summary>
        /// Stays 0 when the constructor parameter is null.
        /// </summary>
        public int IDEmpresaCFE { get; set; }

        #endregion

    }
}
