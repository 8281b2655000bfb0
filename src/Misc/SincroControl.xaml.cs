/*
 * Shows a sync check comparing amounts per table between local and server. The dictionary maps
 * each table name to (local, server) strings. Each entry becomes a grid row with an apply or
 * cancel icon depending on whether the two strings are equal. The key Espacio is shown as database
 * size instead of a row.
 */
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RalbeFen.Misc
{
    public partial class SincroControl : CasoUso
    {
        public SincroControl(IIPointApp app, Dictionary<string, Tuple<string, string>> data) : base(app)
        {
            InitializeComponent();
            RefreshTable(data);
        }

        private void RefreshTable(Dictionary<string, Tuple<string, string>> data)
        {
            var listaData = data.Keys;
            var listaSincro = new List<SincroSelectionData>();
            foreach (var tableName in listaData)
            {
                // Espacio carries the database size in MB in Item1 and gets no grid row.
                if (tableName != "Espacio")
                {
                    var tabla = new SincroSelectionData()
                    {
                        TableName = tableName,
                        ServerAmount = data[tableName].Item2,
                        LocalAmount = data[tableName].Item1
                    };
                    // Plain string comparison: "100" and "100" give the apply icon, "100" and "98"
                    // the cancel icon.
                    if (tabla.ServerAmount.Equals(tabla.LocalAmount))
                    {
                        tabla.Result = $"..\\Images\\32x32\\apply-32.png";
                    }
                    else
                    {
                        tabla.Result = $"..\\Images\\32x32\\button_cancel-32.png";
                    }

                    listaSincro.Add(tabla);
                }
                else
                {
                    lblEspacio.Content = $"Espacio de base de datos: {data[tableName].Item1} MB";
                    decimal nro;
                    // A size that parses as a decimal above 9000, such as 9500, turns the label
                    // red; text that does not parse keeps the default color.
                    if (decimal.TryParse(data[tableName].Item1, out nro) && nro > 9000)
                    {
                        lblEspacio.Foreground = Brushes.Red;
                    }
                }
            }

            SincroGridControl.ItemsSource = listaSincro;
        }
    }

    public class SincroSelectionData
    {
        public string TableName { get; set; }
        public string ServerAmount { get; set; }
        public string LocalAmount { get; set; }
        
        public int? Difference
        {
            get
            {
                int serverInt = -1;
                int localInt = -1;

                // A value that does not parse counts as 0, because TryParse sets the out value to
                // zero on failure; server 120 and local 100 give 20.
                int.TryParse(ServerAmount, out serverInt);
                int.TryParse(LocalAmount, out localInt);
                
                int difference = Math.Abs(serverInt - localInt);
                if (difference >= 0)
                {
                    return difference;
                }
                return null;
            }
        }

        public string Result { get; set; }
    }
}
