/*
 * Runs two branch synchronizations on demand from a background thread and streams their progress
 * into a status text box. The constructor rejects any application whose facade is not a
 * BranchFacade, so the later casts succeed. The click handler disables the button, then the thread
 * calls the replication sync agent and the CFE sync one after the other. Each call has its own
 * try, so a failure in the first still lets the second run. Messages and errors reach the text box
 * through Dispatcher.BeginInvoke, and a finally block re-enables the button and writes a divider
 * when both are done.
 */
using IPoint.Branch.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.ServiceProcess;
using System.Windows;

namespace RalbeFen.Configuracion
{
    public partial class SyncManager : CasoUso
    {
        public SyncManager(IIPointApp app) : base(app)
        {
            if (!(Facade is BranchFacade))
                throw new ErrorDeProgramacionException("Facade debe ser BranchFacade");

            InitializeComponent();
        }

        private void bInvokeSync_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursor())
                {
                    // The start marker is appended on the UI thread before the worker starts, so
                    // it comes before any progress message.
                    TxtStatus.Text += Environment.NewLine + "--- START SYNC ---" + Environment.NewLine;
                    bInvokeSync.IsEnabled = false;

                    // Read here on the UI thread, because the worker thread may not touch WPF
                    // controls directly.
                    var includeDetails = chkIncludeDetail.IsChecked == true;
                    
                    var thread = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            try
                            {
                                // Each message is written to the replication log from the worker
                                // thread, then queued for the UI thread. The UI thread appends it
                                // and moves the caret to the end so the box shows the latest line.
                                var printAction = new Action<string>((msg) =>
                                {
                                    LogHelper.LogReplication(msg);
                                    
                                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                                    {
                                        TxtStatus.Text += Environment.NewLine + msg;
                                        TxtStatus.SelectionStart = TxtStatus.Text.Length;
                                        TxtStatus.Focus();
                                    }));
                                });

                                try
                                {
                                    (Facade as BranchFacade).InvokeReplicationSyncAgent(printAction, includeDetails);
                                }
                                catch (Exception ex)
                                {
                                    ManageSynThreadException(ex);
                                }

                                try
                                {
                                    (Facade as BranchFacade).InvokeSyncCFE(printAction);
                                }
                                catch (Exception ex)
                                {
                                    ManageSynThreadException(ex);
                                }
                            }
                            catch (Exception ex)
                            {
                                ManageSynThreadException(ex);
                            }
                        }
                        finally
                        {
                            // Runs whether or not either step failed, so the button is re-enabled
                            // even after an error.
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                            {
                                bInvokeSync.IsEnabled = true;

                                var divider = "-----------------------**************-------------------------";
                                TxtStatus.Text += Environment.NewLine + Environment.NewLine + divider;
                                TxtStatus.SelectionStart = TxtStatus.Text.Length;
                                TxtStatus.Focus();
                            }));
                        }
                    });

                    // As a background thread it does not keep the process alive if the application
                    // exits mid-sync.
                    thread.IsBackground = true;
                    thread.Priority = System.Threading.ThreadPriority.BelowNormal;
                    // The wait cursor is disposed as soon as the thread starts, not when the sync
                    // finishes.
                    thread.Start();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void ManageSynThreadException(Exception ex)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
            {
                try
                {
                    // The outer message is followed by each inner exception's message, one per
                    // line. If appending fails, the catch replaces the whole log with just the
                    // outer message.
                    TxtStatus.Text += Environment.NewLine + ex.Message;
                    Exception inner = ex.InnerException;
                    while (inner != null)
                    {
                        TxtStatus.Text += Environment.NewLine + inner.Message;
                        inner = inner.InnerException;
                    }
                    TxtStatus.SelectionStart = TxtStatus.Text.Length;
                    TxtStatus.Focus();
                }
                catch 
                {
                    TxtStatus.Text = ex.Message;
                }
            }));
        }

        public override FrameworkElement ContentTitleElement
        {
            get { return null; }
        }
    }
}
