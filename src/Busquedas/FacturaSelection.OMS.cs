/*
 * Sends the invoice selected in this window to OMS. The click handler loads the invoice and
 * rejects it if it has no client. It then asks for the order type, and for an order number only
 * when the invoice lacks one, before calling the facade and confirming. Any exception goes to
 * ExceptionHandler. CajaPOSItem builds a display label from a Caja and a POS.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.Utils;
using IPoint.Entities;
using DevExpress.Xpf.Bars;

namespace RalbeFen.Busquedas
{
	/// <summary>
	/// Interaction logic for FacturaSelection.xaml
	/// </summary>
	public partial class FacturaSelection : MileLio.Commons.UI.BaseWindows.SingletonEntitySelectionWindow<IPoint.Entities.Factura, FacturaSelection>
	{
		public class CajaPOSItem
		{
			public Caja Caja { get; set; }
			public POS Pos { get; set; }

			/// <summary>
			/// The label is "name / number" when both are set, otherwise just the part that is set.
			/// </summary>
			public override string ToString()
			{
				if(Caja != null && Pos != null)
					return Caja.NombreCaja + " / " + Pos.Numero.ToString();
				if(Caja != null)
					return Caja.NombreCaja;
				return Pos.Numero.ToString();
			}
		}

		private void AgregarFacturaAOMS_ItemClick(object sender, ItemClickEventArgs e)
		{
			try
			{
				// The wait cursor is passed to each popup so it can be handled while they show.
				using (WaitCursorHelper waitCursor = this.WaitCursor())
				{
					FacturaSelectionData factura = this.SelectedItem as FacturaSelectionData;

					Factura fact = this.Facade.GetEmptyObjectByID<Factura>(factura.ID);
					// An invoice not found by ID ends the action with no message.
					if (fact == null)
						return;

					if (fact.IDCliente == null)
						throw new BusinessException("La factura no tiene un cliente asociado");

					string numeroOrden = null;
					bool delivery = false;
					MessageInputPopup input = new MessageInputPopup("Agregar factura a OMS", null, true, true);
					input.AddComboField("Tipo de orden", "Tipo de Orden", true, new List<string>() { "Pickup", "Delivery" }, "");
					bool requiereNumeroOrden = false;
					// A non-blank Dato5 is reused as the order number, so the number field is
					// added only when it is blank.
					if (StringUtils.IsNullOrWhiteSpace(fact.Dato5))
					{
						input.AddTextField("Número de Orden", "Numero de Orden", true);
						requiereNumeroOrden = true;
					}
					else numeroOrden = fact.Dato5;
					// Cancelling the dialog returns before AddFacturaToOMS is called.
					if (input.ShowWindowDialog(waitCursor) == true)
					{
						if (requiereNumeroOrden)
							numeroOrden = input.GetFieldValue("Número de Orden") as string;
						string sTipoOrden = input.GetFieldValue("Tipo de orden") as string;
						if (sTipoOrden == null)
							return;
						// Every choice except "Delivery" means pickup.
						delivery = sTipoOrden == "Delivery";
					}
					else return;

					this.Facade.AddFacturaToOMS(factura.GetSelectionEntityID(), numeroOrden, delivery);

					MessageHandler.ShowInformationMessage(this.ContainerWindow, "Se agregó la orden con éxito", waitCursor);
				}
			}
			catch(Exception ex)
			{
				ExceptionHandler.HandleException(ex, this);
			}
		}
	}
}
