using DevExpress.Data;
using DevExpress.Xpf.Grid;
using IPoint.Entities;
using System;
using System.Collections.Generic;

namespace MileLio.Commons.UI
{
    /// <summary>
    /// Agrega a una grilla de filas con SKU las columnas de los datos del SKU (talle, calidad, valores de categorías);
    /// sku da el SKU de la fila de cada índice de la lista.
    /// </summary>
    public class SKUEmpresaSelectionDataHelper
    {
        readonly GridControl grilla;
        readonly Dictionary<string, Func<SKUEmpresaSelectionData, object>> valores = new Dictionary<string, Func<SKUEmpresaSelectionData, object>>();

        public SKUEmpresaSelectionDataHelper(GridControl grilla, Func<int, SKUEmpresaSelectionData> sku)
        {
            this.grilla = grilla;
            grilla.CustomUnboundColumnData += (s, e) =>
            {
                Func<SKUEmpresaSelectionData, object> valor;
                SKUEmpresaSelectionData fila = e.IsGetData && valores.TryGetValue(e.Column.FieldName, out valor) ? sku(e.ListSourceRowIndex) : null;
                if (fila != null)
                    e.Value = valores[e.Column.FieldName](fila);
            };
        }

        public void SetColumnTalleVisibile()
        {
            Agregar("SKU_Talle", MileLio.Commons.Properties.EntitiesFields.Entity_Talle, x => x.Talle);
        }

        public void SetColumnCalidadVisibile()
        {
            Agregar("SKU_Calidad", "Calidad", x => x.Calidad);
        }

        /// <summary>La columna del valor de la categoría en cada SKU.</summary>
        public void SetColumnVisibile(CategoriaProducto categoria)
        {
            Agregar("SKU_Categoria_" + categoria.ID, categoria.Nombre, x => { TuplaCategoriaValor v = x.GetValorCategoria(categoria.ID); return v == null ? null : v.Valor; });
        }

        void Agregar(string campo, string titulo, Func<SKUEmpresaSelectionData, object> valor)
        {
            if (valores.ContainsKey(campo))
                return;
            valores[campo] = valor;
            grilla.Columns.Insert(0, new GridColumn { FieldName = campo, Header = titulo, UnboundType = UnboundColumnType.Object, ReadOnly = true });
        }
    }
}
