/*
 * Dialog that collects a series and a number for each copy (via) of a form, rebuilding one row of
 * editors per copy whenever the copy-count spinner changes. Each row's TextEdit controls carry
 * their row index in Tag, which the change handlers use to write into the matching SerieNumero in
 * Formularios, so the list and the rows are always rebuilt together. Edits to row 0 spread its
 * series to every other row and its number as consecutive values. Accept sets DialogResult only
 * once rows exist and every entry has a series and a positive number.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MileLio.Commons.Utils;
using IPoint.Common.BL.ParamObjects;
using RalbeFen.Properties;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Lógica de interacción para FormulariosPopup.xaml
    /// </summary>
    public partial class FormulariosPopup : Window
    {
        /// <summary>
        /// The list object is created once and afterwards only cleared and refilled; entry i
        /// belongs to the row whose editors have Tag i.
        /// </summary>
        public List<SerieNumero> Formularios {  get; private set; }
        /// <summary>
        /// Set to true by SpnCantVias_EditValueChanged after it builds the rows; BtnAccept_Click
        /// will not accept before then.
        /// </summary>
        private bool WindowGenerated = false;

        public FormulariosPopup(Window owner)
        {
            // Any exception from assigning Owner is swallowed, so the dialog still opens without
            // an owner.
            try
            {
                this.Owner = owner;
            }
            catch { }
            // The list must exist before the spinner assignment below, because the spinner's
            // change handler clears and fills it.
            this.Formularios = new List<SerieNumero>();
            this.InitializeComponent();
            // Assigning the spinner raises SpnCantVias_EditValueChanged, which builds the initial
            // two rows; its BorderContainer null check skips any call that arrives before the
            // container exists.
            this.SpnCantVias.Value = 2;
        }


        private void txtSerie_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                var txt = sender as TextEdit;
                var ix = (int)txt.Tag;
                var value = e.NewValue.ToString();
                // An empty series leaves the previously stored Serie unchanged; txtSerie_Validate
                // marks the empty box instead.
                if (!string.IsNullOrEmpty(value))
                {
                    Formularios[ix].Serie = value;
                    // Only row 0 drives the others: typing A there with three rows sets rows 1 and
                    // 2 to A. Setting Text on them re-enters this handler with a nonzero index,
                    // which just stores the same value.
                    if (ix == 0)
                    {
                        var grd = BorderContainer.Child as Grid;
                        foreach (UIElement uie in grd.Children)
                        {
                            if (uie is TextEdit && ((TextEdit)uie).Name.StartsWith("TxtSerie_"))
                            {
                                var txtEdit = (TextEdit)uie;
                                int i = (int)txtEdit.Tag;
                                if (i != 0)
                                {
                                    txtEdit.Text = value;
                                    SerieNumero curSerieNum = Formularios[i];
                                    curSerieNum.Serie = value;
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void txtNumero_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                var txt = sender as TextEdit;
                var ix = (int)txt.Tag;
                // Convert.ToInt64 turns a null, cleared value into 0, which the check below
                // ignores, so the stored number stays as it was.
                var value = Convert.ToInt64(e.NewValue);
                if (value > 0)
                {
                    Formularios[ix].Numero = value;
                    // Row 0's number spreads as consecutive values over the other rows in child
                    // order, which matches row order because rows are added in sequence: 100 in
                    // row 0 of three rows gives 101 and 102.
                    if (ix == 0)
                    {
                        var next = value + 1;
                        var grd = BorderContainer.Child as Grid;
                        foreach (UIElement uie in grd.Children)
                        {
                            if (uie is TextEdit && ((TextEdit)uie).Name.StartsWith("TxtNumero_"))
                            {
                                var txtEdit = (TextEdit)uie;
                                int i = (int)txtEdit.Tag;
                                if (i != 0)
                                {
                                    txtEdit.EditValue = next;
                                    SerieNumero curSerieNum = Formularios[i];
                                    // The EditValue assignment above already re-entered this
                                    // handler with a nonzero index; post-increment stores the same
                                    // value here and then advances next for the following row.
                                    curSerieNum.Numero = next++;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void txtSerie_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            try
            {
                if (String.IsNullOrEmpty((string)e.Value))
                    e.SetError(Messages.Facturacion_Formularios_EmptySerie, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, this); }
        }

        private void txtNumero_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            try
            {
                // A value that Convert.ToInt64 cannot parse throws and goes to ExceptionHandler
                // instead of marking the box.
                if (e.Value == null || Convert.ToInt64(e.Value) < 1) e.SetError(Messages.Facturacion_Formulatios_NumeroOutOfBounds, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, this); }
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the condition fails nothing happens and the dialog stays open; setting
                // DialogResult to true closes a dialog shown with ShowDialog.
                if (WindowGenerated && Formularios.TrueForAll(f => !string.IsNullOrEmpty(f.Serie) && f.Numero > 0))
                    this.DialogResult = true;
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, this); }
        }

        private void SpnCantVias_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (BorderContainer != null)
                {
                    // Every change of the count discards all rows and entries, so values typed
                    // earlier are lost.
                    Formularios.Clear();
                    var grd = new Grid();
                    grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                    grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                    grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                    // The spinner value is unboxed as decimal; any other boxed type throws and is
                    // reported through ExceptionHandler.
                    var vias = (decimal)e.NewValue;
                    var etiquetaStyle = Application.Current.FindResource("etiquetaCampo") as Style;
                    var numeroStyle = Application.Current.FindResource("CampoEnteroLongDX") as Style;
                    var serieStyle = Application.Current.FindResource("CampoCodigoDX") as Style;
                    TextEdit firstSerie = null;

                    for (int i = 0; i < vias; i++)
                    {
                        var row = new RowDefinition() { Height = new GridLength(30) };
                        grd.RowDefinitions.Add(row);
                        // The entry is added in the same order as its row, so Formularios[i]
                        // matches Tag i; every entry gets form number 1 and a 1-based copy number.
                        var serieNum = new SerieNumero() { NumeroFormulario = 1, NumeroVia = i + 1 };
                        Formularios.Add(serieNum);

                        var tbllbl = new TextBlock
                        {
                            Style = etiquetaStyle,
                            Margin = new Thickness(3, 0, 3, 0),
                            Text = Labels.Facturacion_FormularoisPopup_Via + " " + (i + 1)
                        };
                        Grid.SetRow(tbllbl, i);
                        Grid.SetColumn(tbllbl, 0);
                        grd.Children.Add(tbllbl);

                        var txtSerie = new TextEdit
                        {
                            Name = "TxtSerie_" + i,
                            Style = serieStyle,
                            MinWidth = 50,
                        };
                        txtSerie.Validate += txtSerie_Validate;
                        txtSerie.EditValueChanged += txtSerie_EditValueChanged;
                        txtSerie.Tag = i;

                        Grid.SetRow(txtSerie, i);
                        Grid.SetColumn(txtSerie, 1);
                        grd.Children.Add(txtSerie);
                        if (firstSerie == null)
                            firstSerie = txtSerie;

                        // AllowNullInput lets the box be cleared, which the change handler reads
                        // as 0 and txtNumero_Validate rejects.
                        var txtNum = new TextEdit
                        {
                            Name = "TxtNumero_" + i,
                            Style = numeroStyle,
                            MinWidth = 80,
                            AllowNullInput = true,
                        };


                        txtNum.Validate += txtNumero_Validate;
                        txtNum.EditValueChanged += txtNumero_EditValueChanged;

                        txtNum.Tag = i;
                        Grid.SetRow(txtNum, i);
                        Grid.SetColumn(txtNum, 2);
                        grd.Children.Add(txtNum);

                    }
                    // Replacing the container's child discards the old rows together with their
                    // handlers.
                    this.BorderContainer.Child = grd;
                    // Focus goes to row 0's series box, the one whose edits spread to the other
                    // rows.
                    firstSerie.Focus();
                    WindowGenerated = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
    }
}
