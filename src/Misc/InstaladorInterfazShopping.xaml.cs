/*
 * Installs the files for the shopping interface selected in a ParametroInst on a background
 * thread, and the window closes itself when the work ends. RunBackgroundWorker starts a
 * BackgroundWorker whose DoWork calls InstallInterfaz. That method reads the code from GetLOV()
 * and does nothing when there is no parameter, no value or the "none" code. It copies files for
 * INTERFAZ_IRSA and throws for any other code. CopyIrsaFiles creates the fixed target folder if it
 * is missing and extracts a zip stored beside the executable into it. Any exception reaches
 * RunWorkerCompleted, which reports it and then closes the window.
 */
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using IPoint.Entities;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Threading;
using System.Windows.Forms;
using Path = System.IO.Path;

namespace RalbeFen.Misc
{
    /// <summary>
    /// Lógica de interacción para InstaladorInterfazShopping.xaml
    /// </summary>
    public partial class InstaladorInterfazShopping : Window
    {
        private ParametroInst _interfazShoppingParam;
        private BackgroundWorker _backgroundExtracting;
        private const string THREAD_NAME = "BackgroundInterfazExtractingWorker";

        //CONFIGURACIÓN
        private const string IRSA_INSTALLATION_PATH = @"C:\MileLio_Files\Irsa";
        /// <summary>
        /// Relative to the executable's folder, not to the working directory.
        /// </summary>
        private const string IRSA_FILES_FOLDER = @"InterfazShoppingInstall\Irsa";
        private const string IRSA_FILES_ZIP = "irsa_files.zip";


        /// <summary>
        /// Only stores the parameter; nothing runs until RunBackgroundWorker is called.
        /// </summary>
        public InstaladorInterfazShopping(ParametroInst interfazShopping)
        {
            InitializeComponent();
            _interfazShoppingParam = interfazShopping;
        }

        public void RunBackgroundWorker()
        {
            _backgroundExtracting = new BackgroundWorker();
            _backgroundExtracting.DoWork += BackgroundExtracting_DoWork;
            _backgroundExtracting.RunWorkerCompleted += BackgroundExtracting_RunWorkerCompleted;
            _backgroundExtracting.RunWorkerAsync();
        }

        private void BackgroundExtracting_DoWork(object sender, DoWorkEventArgs e)
        {
            // A thread's Name can be set only once, and pool threads are reused, so it is named
            // only when unnamed.
            if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = THREAD_NAME;
            InstallInterfaz();
        }

        private void BackgroundExtracting_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception from InstallInterfaz arrives here as e.Error. It is reported, and the
            // window closes whether or not the work succeeded.
            if (e.Error != null)
                ExceptionHandler.HandleException(e.Error, this);
            this.Close();
        }

        private void InstallInterfaz()
        {
            if (_interfazShoppingParam == null || _interfazShoppingParam.GetLOV() == null) return;

            if(_interfazShoppingParam.GetLOV().Codigo == ParametrosValues.EXEC_PROG_AFTER_FACTURA_NONE)
                return ;

            string etiquetaInterfazSelected = _interfazShoppingParam.GetLOV().Codigo;

            // ToUpper makes the match case-insensitive, so "interfaz_irsa" also selects the Irsa
            // branch.
            switch (etiquetaInterfazSelected.ToUpper())
            {
                case "INTERFAZ_IRSA":
                    CopyIrsaFiles();
                    break;
                default:
                    // Thrown on the worker thread and delivered to RunWorkerCompleted as e.Error.
                    throw new ErrorDeProgramacionException("No existe una implementación para la interfaz "+ etiquetaInterfazSelected);
            }
        }

        private void CopyIrsaFiles()
        {
            bool directoryExist = Directory.Exists(IRSA_INSTALLATION_PATH);

            if (!directoryExist)
                Directory.CreateDirectory(IRSA_INSTALLATION_PATH);

            // For an executable in folder X, the zip is read from
            // X\InterfazShoppingInstall\Irsa\irsa_files.zip.
            string currentDirectory = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string zipPath = Path.Combine(currentDirectory, IRSA_FILES_FOLDER, IRSA_FILES_ZIP);

            ZipHelper.DecompressFile(zipPath, IRSA_INSTALLATION_PATH);
        }
    }
}
