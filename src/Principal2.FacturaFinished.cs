/*
 * Runs the work that follows printing or voiding an invoice. It refreshes any open invoice, audit,
 * cash-movement and form-control windows, and can hand the invoice to an external program on a
 * background worker. PrintFactura makes the print attempt and then loops through a retry / void /
 * resolve-later dialog until the invoice is printed, voided or postponed.
 * CheckAndFixFacturasTemporalesPosActual uses that loop to block the user while the current POS
 * still has temporary invoices. ShoppingInterface loads the configured external program on first
 * use. The worker handlers call the facade for invoices and cash closings and report failures once
 * they finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IPoint.Branch.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.UI;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.Utils;
using System.Windows;
using IPoint.Entities;
using RalbeFen.Busquedas;
using RalbeFen.Facturacion;
using RalbeFen.Properties;
using Messages = MileLio.Commons.Properties.Messages;
using IPoint.Common.BL.Model;

namespace RalbeFen
{
	/// <summary>
	/// Interaction logic for Principal2.xaml
	/// </summary>
	public partial class Principal2
	{
		#region Properties

		/// <summary>
		/// Lazily resolves the external program named by the EXEC_PROG_AFTER_FACTURA parameter of
		/// the current POS. A missing parameter or the NONE value leaves it null and marks it as
		/// queried, so later reads return null without asking again.
		/// </summary>
		public MileLio.Commons.Interfaces.IShopping ShoppingInterface
		{
			get
			{
				if (_ShoppingInterface == null)
				{
					if (_ShoppingInterfaceConsultado) return _ShoppingInterface; // Si fue a buscarla y no encontró nada, no sigue volviendo a preguntarlo
					_ShoppingInterfaceConsultado = true;
					// The parameter is read only on the first query, or again after a failed DLL
					// load has reset the queried flag.
					ParametroInst param= Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.EXEC_PROG_AFTER_FACTURA);
					if (param != null && (!param.GetLOV().Codigo.Equals(ParametrosValues.EXEC_PROG_AFTER_FACTURA_NONE)))
					{
						_ShoppingInterface = Facade.GetInterfazShopping(param.GetLOV().Codigo);
						if (_ShoppingInterface == null)
						{
							try
							{
								// Clearing the flag before the throw makes the next read of the
								// property try to load the DLL again. The throw and catch only
								// route the message through ExceptionHandler, so the getter itself
								// never throws here.
								_ShoppingInterfaceConsultado = false;
								throw new BusinessException(
									string.Format("Ocurrió un error cargando la DLL de la interfaz {0} de la carpeta de Extensiones, elimine la carpeta completa y vuelva a descargar las extensiones.", param.GetLOV().Codigo), ExceptionType.Logical);
							}
							catch (Exception e)
							{
								ExceptionHandler.HandleException(e, this);
							}
						}
					}
				}
				return _ShoppingInterface;
			}
		}

		
		
		/// <summary>
		/// Called after an invoice has been printed or rolled back. It refreshes open windows on
		/// the caller's thread and decides whether the external program must be told. That call
		/// runs on InterfazShoppingFacturasBG, so this method returns before the external program
		/// has answered.
		/// </summary>
		public void FacturaFinished(FacturaSelectionData factura, WaitCursorHelper wait, bool isRollbackFactura = false, bool isFacturaManual = false)
		{
			#region DEBUG

			System.Console.WriteLine("FacturaFinished Start. ThreadID:  " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());

			#endregion

			#region Variables Locales

			if (factura == null)
				throw new System.ArgumentNullException("factura");

			bool execInterface = false;

			#endregion

			#region Determinacion si se Ejecuta o no la Intraz

			// With no interface configured, nothing is sent. For a normal invoice with
			// ImprimirResultadoEnFactura true and isFacturaManual false, execInterface stays
			// false. That same flag is passed to Facade.PrintFactura as ImpresoraFiscalInstalada.
			// A manual invoice is always sent.
			if (ShoppingInterface != null)
			{
				// For a rollback, an invoice with FechaImpresion set is sent even if it is not
				// manual; one never printed and not manual is skipped.
				if (isRollbackFactura)
				{
					// Se manda siempre si la factura fue impresa, tenga o no el param configurado
					// Tambien se manda si es factura manual en la que se elige al cliente
					// manualmente, de lo contrario no se indica al shopping el rollback
					if (factura.FechaImpresion.HasValue | isFacturaManual)
						execInterface = true;
				}
				else
				{
					// Se determina si se manda o no en base al param
					if (ShoppingInterface.ImprimirResultadoEnFactura && !isFacturaManual)
						execInterface = false;
					else
						execInterface = true;

				}
			}

			#endregion

			#region ReLOAD de la ventana de consultas y adm Fact

			// The refresh happens before the worker starts, so the search windows show the new
			// state whether or not the external call later succeeds.
			RefreshOpenedWindowsAfterFacturaFinished(wait);

			#endregion

			#region Interfaz Shopping

			if (execInterface && ShoppingInterface != null)
			{
				// Item1 is the invoice and Item2 the rollback flag;
				// InterfazShoppingFacturasBG_DoWork unpacks them in that order.
				InterfazShoppingFacturasBG.RunWorkerAsync(new Tuple<FacturaSelectionData, bool>(factura, isRollbackFactura));
			}

			#endregion

			#region DEBUG

			System.Console.WriteLine("FacturaFinished End. ThreadID: " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());

			#endregion
		}

		/// <summary>
		/// Re-runs the search of each of the four documents that is currently open, so lists and
		/// cash movements include the finished invoice. The two invoice-list documents are
		/// refreshed only when their content is a FacturaSelection.
		/// </summary>
		private void RefreshOpenedWindowsAfterFacturaFinished(WaitCursorHelper wait)
		{
			DevExpress.Xpf.Docking.BaseLayoutItem doc = base.DocumentOpened(SubMenu_Consultas_Facturas, wait);
			if (doc != null)
			{
				object winContent = (doc as DevExpress.Xpf.Docking.DocumentPanel).Content;
				if (winContent is RalbeFen.Busquedas.FacturaSelection)
					(winContent as FacturaSelection).ExecuteSearch(null, true);
			}
			doc = base.DocumentOpened(SubMenu_AuditoriaFacturas, wait);
			if (doc != null)
			{
				object winContent = (doc as DevExpress.Xpf.Docking.DocumentPanel).Content;
				if (winContent is RalbeFen.Busquedas.FacturaSelection)
					(winContent as FacturaSelection).ExecuteSearch(null, true);
			}
			doc = base.DocumentOpened(SubMenu_Caja_Movimientos, wait);
			if (doc != null)
				((doc as DevExpress.Xpf.Docking.DocumentPanel).Content as MovimientosCaja).DoSearch(wait);
			doc = base.DocumentOpened(SubMenu_ControlForms, wait);
			if (doc != null)
				((doc as DevExpress.Xpf.Docking.DocumentPanel).Content as ControlFormularios).DoSearch(wait);

		}

        /// <summary>
        /// Returns false without printing if the fiscal printer configuration is still not OK after
        /// CheckConfiguracionImpresoras. It returns true at once when the POS has no temporary
        /// invoice. Otherwise it runs the resolution loop on the latest one and returns true only
        /// if no temporary invoice is left afterwards.
        /// </summary>
        internal bool CheckAndFixFacturasTemporalesPosActual(WaitCursorHelper wait)
        {
			if (!ImpresoraFiscalConfigOK)
			{
				CheckConfiguracionImpresoras(wait);
				if (!ImpresoraFiscalConfigOK)
				{
					return false;
				}
			}
			EntityID<Factura> idFactura = Facade.UltimoIDFacturaTempDePosActual();
            if (idFactura == null)
                return true; // No hay facturas temporales en este POS

            // Passing false skips the direct print and goes straight to the resolution dialog
            // under the general error title. The returned data is not used, because the second
            // query below decides the result.
            FacturaSelectionData impresa = PrintFactura(idFactura, false, null, wait);

            return Facade.UltimoIDFacturaTempDePosActual() == null; // Si después de intentar la impresión hay facturas temporales, todavía no se pudo resolver la situación, por ende no lo deja continuar
        }

        /// <summary>
        /// Imprime la factura
        /// Lanza Excepcion en solo lectura
        /// </summary>
        /// <param name="idFactura"></param>
        /// <param name="isFirstPrintFactura">Esta variable se usa para determinar si es la ultima factura que se imprimio o es la factura actual que se debe imprimir, si es la factura actual, se debe armar y ejecutar una recomposicion del objeto FacturaSelectionData. Si no, levanta la factura del objeto de la ultima factura que se grabo</param>
        /// <param name="wait"></param>
		/// <returns>Retorna null si la facura no fue impresa</returns>
        public override FacturaSelectionData PrintFactura(EntityID<Factura> idFactura, bool isFirstPrintFactura, List<PagoFacturaSelectionData> vencimientosPendientes, WaitCursorHelper wait, bool print = true)
		{
			bool printedFactura = false;
			// True only when an interface exists and prints its result on the invoice; it tells
			// Facade.PrintFactura which printing mode to use.
			bool ImpresoraFiscalInstalada = (this.ShoppingInterface != null)
									&& this.ShoppingInterface.ImprimirResultadoEnFactura;
			
			FacturaSelectionData FacturaPrintedData = null;
			bool printError = false;
			string errTitle = "";
			
			if (isFirstPrintFactura)
			{
				#region primer intento de impresion de la factura actual

				try
				{

						FacturaPrintedData = Facade.PrintFactura(idFactura.ID, IPoint.Entities.IDsHelper.GetEntityID<POS>(SessionManager.GetInstance().Pos), this.ShowVencimientosEnFacturas, vencimientosPendientes, ImpresoraFiscalInstalada, print);
						printedFactura = true;
				}
				catch (Exception ex)
				{
                    // An ApiNotResponding error sets printError, which removes the retry button
                    // from the dialog when there is no fiscal printer.
                    if(ex is BusinessException)
                    {
                        if((ex as BusinessException).ExceptionType == ExceptionType.ApiNotResponding)
                        {
                            printError = true;
                        }
                    }
                    LogHelper.LogUnhandledException(ex, "Error al Imprimir Factura o al llamar a la Interfaz");
					errTitle = ex.Message;
					MessageHandler.ShowErrorMessage(this, ex.Message, wait, ex.InnerException != null ? ex.InnerException.Message : null);
					
				}

				#endregion
			}
			else
			{
				errTitle = Messages.FacturasTemporales_GeneralError;
			}

			//- en caso de error se muestra un dialogo
			//   adicional al POS, y se permite anular o reintentar

			while (!printedFactura)
			{
				// Each pass rebuilds the dialog, and its text embeds errTitle, the message of the
				// latest failure.
				string confirLeftLabel = Messages.FacturasTemporales_Resolver_ButtonLabel;
				string confirRightLabel = Messages.FacturasTemporales_Eliminar_ButtonLabel;
				string confirCancelLabel = Messages.FacturasTemporales_Resolver_ResolverLuego_ButtonLabel;
				string msg = string.Format(Messages.FacturasTemporales_Resolver_MessageText, errTitle, confirLeftLabel);

				MessageConfirmationResult fixResult;

				
                // A fiscal printer gets a three-button dialog. Without one, the two-button dialog
                // maps Yes to a single action: void (ConfirmedRight) when printError is set,
                // otherwise retry (ConfirmedLeft). No maps to Cancelled.
                if (this.HayImpresoraFiscal() != null)
                {
					 fixResult = MessageHandler.ShowConfirmationMessageCancel(this, msg, wait, confirLeftLabel, confirRightLabel, confirCancelLabel);
                }
				else
                {
					if (printError)
					{
						fixResult = MessageHandler.ShowConfirmationMessage(this, msg, wait, confirRightLabel, confirCancelLabel) ? MessageConfirmationResult.ConfirmedRight : MessageConfirmationResult.Cancelled;
					}    
					else
					{
						fixResult = MessageHandler.ShowConfirmationMessage(this, msg, wait, confirLeftLabel, confirCancelLabel) ? MessageConfirmationResult.ConfirmedLeft : MessageConfirmationResult.Cancelled;
					}
				}
				// Resolving later leaves the invoice temporary, printedFactura false and
				// FacturaPrintedData null.
				if (fixResult == MessageConfirmationResult.Cancelled)
				{
					//- falla la impresion y el usuario indica no
					//  resolver el problema de imprimir ni descartarla
					//  entonces los datos quedan en la tabla 
					//  [FacturasTemporales]  y puede resolverse
					//  el problema en una proxima sesion.
					break;
				}
				else if (fixResult == MessageConfirmationResult.ConfirmedRight)
				{
					#region Anulación

					// Voiding loads the invoice to show its internal number and total in the
					// confirmation. Declining that confirmation goes round the loop and shows the
					// dialog again.
					FacturaSelectionData facturaInfo = Facade.GetFactura(idFactura);
					string msgConfirm = StringUtils.FormatString(Labels.FacturaSelection_BorrarFactura,
																idFactura.ID,
																facturaInfo.SerieYNroInterno,
																facturaInfo.MonedaSimbolo,
																facturaInfo.TotalFinalIVAIncl.ToString("###.00"));
					if (MessageHandler.ShowConfirmationMessage(this, msgConfirm, wait))
					{
						var autorizacionWindow = new AutorizacionWindow(new RalbeFenApp(), this, typeof(Factura), idFactura.ID,
											 Labels.Facturacion_Autorizacion_BorrarManualONoImpresa_Reason,
											 Labels.Facturacion_Autorizacion_BorrarManualONoImprsaDenegada,
											 null, null,
											 true, new string[] { FuncionesSeguridadCodes.BORRAR_DOCUMENTO_MANUAL_O_NO_IMPRESO });
						// A denied authorization still reaches the break below, so the loop ends
						// without a rollback.
						if (autorizacionWindow.ShowWindowDialog(wait) ?? false)
						{
							// A non-return invoice paid with a credit card first opens the card
							// refund window. The wait cursor is released around that modal window
							// and restored after it.
							if (!facturaInfo.TipoDocumentoEsDevolucion && facturaInfo.AllMediosPago.Where(x => x.TipoMPago == TipoMPago.TarjetaDeCredito).Any())
							{
								DevolucionTC win = new RalbeFen.Facturacion.DevolucionTC(Facade, facturaInfo);
								if (wait != null)
									wait.TemporaryDispose();
								if (!(win.ShowDialog() ?? false))
									MessageHandler.ShowInformationMessage(this, Labels.FacturaSelection_Anular_DevolucionTC, wait);
								if (wait != null)
									wait.TemporaryUnDispose();
							}
							using (WaitCursorHelper waitBorrarFactura = new WaitCursorHelper(this))
							{
								// The rollback happens before the authorization is saved; a
								// failure while saving the authorization is ignored and does not
								// undo the rollback.
								Facade.RollBackFactura(idFactura, false);
								try
								{
									Facade.SaveAutorizacion(autorizacionWindow.Autorizacion);
								}
								catch { }
								// Reports the void as a rollback. isFacturaManual keeps its
								// default false here, so the external program is told only if the
								// invoice had FechaImpresion set.
								FacturaFinished(facturaInfo, wait, isRollbackFactura: true);
							}
						}
						break;
					}

					#endregion

				}
				else if (fixResult == MessageConfirmationResult.ConfirmedLeft)
				{
					try
					{
						// Retries as a reprint of both the fiscal and the non-fiscal document,
						// recording the previous error as the reason. On failure errTitle and
						// printError are updated and the loop asks again.
						FacturaPrintedData = Facade.ReimprimirDocumento(idFactura.ID,
																		DocumentoAImprimir.DocumentoAImprimirModo.FiscalYNoFiscal,
																		SessionManager.GetInstance().POSid.Value,
																		Messages.FacturasTemporales_Reintentar + errTitle,
																		null) as FacturaSelectionData;
						printedFactura = true;
					}
					catch (Exception ex2)
					{
                        if (ex2 is BusinessException)
                        {
                            if ((ex2 as BusinessException).ExceptionType == ExceptionType.ApiNotResponding)
                            {
                                printError = true;
                            }
                        }
                        errTitle = ex2.Message;
					}
				}
			}

			// Only a successful print or reprint triggers the normal, non-rollback
			// FacturaFinished; the void path has already made its own call.
			if (printedFactura)
				FacturaFinished(FacturaPrintedData, wait);

			// Enforces that success and non-null data always go together. A facade call that
			// returned null without throwing ends here in an exception.
			if (printedFactura != (FacturaPrintedData != null))
				throw new ErrorDeProgramacionException("ImpresionOK no concuerda con printedFactura 1");

			// Null when the user postponed the invoice or it was voided.
			return FacturaPrintedData;

            
		}		
		#endregion

		#region Private methods

		/// <summary>
		/// Runs the post-cash-closing external call off the UI thread, with the closing's
		/// ArqueoCaja ID as the worker argument.
		/// </summary>
		private void InterfazShoppingCierresBG_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = "InterfazShoppingCierresBGWorker";

			Facade.ExecuteAfterCierreCaja(e.Argument as EntityID<ArqueoCaja>);
		}
		private void InterfazShoppingFacturasBG_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			// A thread's name can be set only once, so a thread that already has a name is left as
			// it is.
			if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = "InterfazShoppingFacturasBGWorker";

			// Se pasa el Item2 como parametro, para indicar que fue un rollback (anulación) de la factura
			var data = e.Argument as Tuple<FacturaSelectionData, bool>;
			// Item2 true tells the external program that the invoice was rolled back.
			Facade.ExecuteAfterFactura(data.Item1, data.Item2);
		}


		/// <summary>
		/// Shows worker errors on the UI thread, naming the interface by its LOV Valor or a
		/// fallback text. Any exception raised while reporting is swallowed, so this handler never
		/// throws.
		/// </summary>
		private void InterfazShoppingFacturasBG_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			try
			{
				if (e.Error != null)
				{
					using (WaitCursorHelper wait = new WaitCursorHelper(this))
					{
                        IPoint.Entities.ParametroInst parm = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.EXEC_PROG_AFTER_FACTURA);
						string interfaz = parm != null ? parm.GetLOV().Valor : "INTERFAZ NO DEFINIDA";
						MessageHandler.ShowErrorMessage(null, StringUtils.FormatString(Messages.InterfazShopping_Error,
						   interfaz, e.Error.Message), wait);
					}
				}
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Unlike the invoice handler, it shows no message when the cash-closing parameter is
		/// missing. It still logs the error and mails support.
		/// </summary>
		private void InterfazShoppingCierresBG_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			try
			{
				if (e.Error != null)
				{
					using (WaitCursorHelper wait = new WaitCursorHelper(this))
					{
						IPoint.Entities.ParametroInst parm = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.EXEC_PROG_AFTER_CIERRE_CAJA);
						if (parm != null)
							MessageHandler.ShowErrorMessage(null, StringUtils.FormatString(Messages.InterfazShopping_Error,
							   parm.GetLOV().Valor, e.Error.Message), wait);
                        var mail = LogHelper.LogUnhandledException(e.Error);
                        IPoint.Common.Utils.MailUtils.SendMailToSupport(mail.Item1, mail.Item2);
                    }
				}
			}
			catch (Exception)
			{ }
		}

        /// <summary>
        /// Refreshes the label of cash counts with differences and, if the cash-movement window is
        /// open, re-runs its search.
        /// </summary>
        internal void ArqueoCajaFinished(TipoArqueo tipo, WaitCursorHelper wait)
		{
			RefreshArqueosConDiferenciasLabel();
			DevExpress.Xpf.Docking.BaseLayoutItem doc = base.DocumentOpened(SubMenu_Caja_Movimientos, wait);
			if (doc != null)
				((doc as DevExpress.Xpf.Docking.DocumentPanel).Content as MovimientosCaja).DoSearch(wait);
		}


		#endregion

		/// <summary>
		/// The menu entry and all its links follow whether HayImpresoraFiscal finds a fiscal
		/// printer.
		/// </summary>
		public void SetMenuImpresoraFiscalVisibility()
		{
			bool isFiscal = this.HayImpresoraFiscal() != null;
			SubMenu_Caja_ImpresoraFiscal.IsVisible = isFiscal;
			SubMenu_Caja_ImpresoraFiscal.Links.ToList().ForEach(x => x.IsVisible = isFiscal);
		}
	}
}
