/*
 * Shows the current exchange rate of each currency for the date the facade reports, in a use-case
 * view whose title includes that date; Escape closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using IPoint.Entities;
using System.Collections.Generic;
using MileLio.Commons.Utils;
using MileLio.Commons.UI.Util;

namespace RalbeFen.Misc
{
	public partial class Cotizaciones : CasoUso
	{
		public List<MonedaCotizacion> Lineas { get; set; }
		public DateTime FechaActual { get; set; }

		public Cotizaciones(IIPointApp app)
			: base(app)
		{
			// Date and rates are loaded before InitializeComponent so the bindings find them
			// already filled; the rates are copied into a new List.
			FechaActual = Facade.GetFechaActual();
			Lineas = new List<MonedaCotizacion>(this.Facade.GetCotizacionesActuales());
			InitializeComponent();
			Titulo = new CultureConverter().Convert(FechaActual, null, Properties.Labels.Cotizaciones_Title, null).ToString();
		}

		public override FrameworkElement ContentTitleElement
		{
			get
			{
				return this.ContentTitle;
			}
		}

		protected override void OnEscape(WaitCursorHelper wait)
		{
			Close(wait);
		}
	}
}
