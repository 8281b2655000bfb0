/*
 * Builds the point-of-sale main window's billing and stock menus at run time from
 * per-document-type menu settings that Facade returns. Billing document types (automatic, then
 * manual) become buttons in Menu_Facturacion, followed by voucher types, then fixed links for
 * resuming, delivery notes and queries. Delivery-note types become buttons in
 * SubMenu_StockRemitosMenu. Every dynamic button is registered in BManager under a name built from
 * its type, so the name check skips types that are already present. SubMenu_ItemClick is shared by
 * all of them. The method records the allowed type lists and the default billing button in window
 * state and ends by building the custom reports menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Bars;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.UI.Util;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Properties;

namespace RalbeFen
{
    /// <summary>
    /// Interaction logic for Principal2.xaml
    /// </summary>
    public partial class Principal2 : PrincipalBase, IPrincipal
    {
        /// <summary>
        /// Adds items in a fixed order: billing types, a separator, vouchers, the resume and
        /// delivery-note links (only when billing types exist), the query links, then the stock
        /// delivery notes and finally the custom reports menu. Menu position follows insertion
        /// order, so reordering the blocks reorders the menus.
        /// </summary>
        private void CreateDynamicMenus()
        {
            // Facturación

            var tiposMinoristasMenuPOS = Facade.GetConfiguracionMenu(TipoDoc.Minorista, true, false);
            // The last argument selects manual document types; the same pair of calls is repeated
            // below for vouchers and delivery notes.
            var tiposMinoristasManualMenuPOS = Facade.GetConfiguracionMenu(TipoDoc.Minorista, true, true);

            // Automatic types come first and manual ones after, so the single separator added
            // before the first manual item falls between the two groups.
            TiposDocumentosFacturaPermitidos = new List<ConfiguracionMenuPOS>(tiposMinoristasMenuPOS.Concat(tiposMinoristasManualMenuPOS));

            // Decides which button becomes DefaultBarItem; when it is null, the first billing
            // button added is used instead.
            var tipoDocDefault = Facade.GetTipoDocumentoDefaultForFacturacion();

            // esFirst picks the fallback default button. agregarImpar makes sure only one
            // separator is placed before the manual billing types.
            var esFirst = true;
            var agregarImpar = true;

            #region Imagenes

            // Image IDs for all allowed types are gathered up front so that their URLs come back
            // from one GetURLImages call, not one call per menu item.
            var listaIDs = TiposDocumentosFacturaPermitidos.Select(x => x.TipoDocumento.ImagenMenu.GetEntityID()).ToList();

            var url_imagenes = Facade.GetURLImages(listaIDs);

            #endregion

            if (TiposDocumentosFacturaPermitidos != null && TiposDocumentosFacturaPermitidos.Any())
                foreach (var tipoDoc in TiposDocumentosFacturaPermitidos)
                {
                    // The name identifies the document type and is the key for the duplicate check
                    // below.
                    var name = CreateDynamicFacturaItemName(tipoDoc);

                    // A button with this name is already registered in BManager, so this type is
                    // skipped and no second button or link is added when the method runs again.
                    if (BManager.Items.Where(x => x.Name == name).Any())
                        continue;

                    var item = new BarButtonItem
                    {
                        Name = name,
                        Content = tipoDoc.TipoDocumento.Nombre + " (" + tipoDoc.Moneda.Simbolo + ")",
                        CategoryName = MenuNames.Facturacion
                    };
                    item.ItemClick += SubMenu_ItemClick;
                    // The button carries the FACTURACION_MINORISTA permission, the same one used
                    // for every billing and voucher button built here.
                    item.SetPermisosRequeridos("FACTURACION_MINORISTA");

                    if (tipoDoc.TipoDocumento.ImagenMenu != null)
                    {
                        // Copies the URL from the batch lookup onto the image entity by its
                        // IDImagenMenu, with null passed as the fallback value, so the converter
                        // below can see it.
                        tipoDoc.TipoDocumento.ImagenMenu.ImageURL = url_imagenes.GetValue(tipoDoc.TipoDocumento.IDImagenMenu.Value, (string)null);
                    }

                    var imageOrEmptyConvtr = new ImageOrEmptyImageConverter();
                    // The converter result is dynamic: a BitmapImage is used directly, a string is
                    // treated as a location to download from, and any other result leaves the
                    // button without glyphs.
                    dynamic imageVM = imageOrEmptyConvtr.Convert(tipoDoc.TipoDocumento.ImagenMenu, typeof(BitmapImage), ImageConverterType.ReturnNullInVMIfEmpty, null);

                    if (imageVM is BitmapImage)
                    {
                        item.LargeGlyph = ((BitmapImage)imageVM).ScaleImage(32, 32);
                        item.Glyph = ((BitmapImage)imageVM).ScaleImage(MAX_DIF_SERVER_TIME_IN_HOURS, MAX_DIF_SERVER_TIME_IN_HOURS);
                    }
                    else if (imageVM is string)
                    {
                        // When the download does not give a byte array, or the bytes do not decode
                        // to an image, both glyphs are set to null and the button shows text only.
                        var streamFile = UrlImageDownloader(imageVM) as byte[];
                        var bitmapImage = streamFile != null ? streamFile.ToBitmapImage() : null;
                        item.LargeGlyph = bitmapImage != null ? bitmapImage.ScaleImage(32, 32) : null;
                        // LargeGlyph is 32x32 and Glyph is 16x16, and the link below shows the
                        // small glyph.
                        item.Glyph = bitmapImage != null ? bitmapImage.ScaleImage(16, 16) : null;
                    }

                    // Runs once, before the first manual type, and then agregarImpar is cleared.
                    // With input order A, B, M1, M2 (M = manual), the menu reads A, B, separator,
                    // M1, M2.
                    if (agregarImpar && tipoDoc.TipoDocumento.Manual)
                    {
                        Menu_Facturacion.ItemLinks.Add(new BarItemLinkSeparator());
                        agregarImpar = false;
                    }

                    // Registering the item in BManager is what makes the name check find it on a
                    // later call.
                    BManager.Items.Add(item);

                    var barItemLink = item.CreateLink();
                    // Each link shows its text with a small glyph docked to the left; every link
                    // created in this method gets the same three settings.
                    barItemLink.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
                    barItemLink.UserGlyphAlignment = System.Windows.Controls.Dock.Left;
                    barItemLink.UserGlyphSize = GlyphSize.Small;

                    Menu_Facturacion.ItemLinks.Add(barItemLink);

                    if (tipoDocDefault != null)
                    {
                        // A button matches the default only when both its document type ID and its
                        // currency ID match. If several match, the last one wins; if none match,
                        // DefaultBarItem keeps its previous value.
                        if (tipoDoc.TipoDocumento.IDTipoDocumento == tipoDocDefault.TipoDocumento.IDTipoDocumento &&
                            tipoDoc.Moneda.IDMoneda == tipoDocDefault.Moneda.IDMoneda)
                            DefaultBarItem = item;
                    }
                    else
                    {
                        // Only reached when no default type is configured: the first button added
                        // becomes the default, and later buttons do not replace it.
                        if (esFirst)
                        {
                            DefaultBarItem = item;
                            esFirst = false;
                        }
                    }
                }

            // Voucher types are loaded the same way as billing types, and their image URLs are
            // resolved in their own batch.
            var tiposValeMenuPOS = Facade.GetConfiguracionMenu(TipoDoc.Vale, true, false);
            var tiposValeManualMenuPOS = Facade.GetConfiguracionMenu(TipoDoc.Vale, true, true);

            TiposDocumentosValePermitidos = new List<ConfiguracionMenuPOS>(tiposValeMenuPOS.Concat(tiposValeManualMenuPOS));

            var listaValesIDs = TiposDocumentosValePermitidos.Select(x => x.TipoDocumento.ImagenMenu.GetEntityID()).ToList();

            var url_imagenes_vales = Facade.GetURLImages(listaValesIDs);

            if (TiposDocumentosValePermitidos != null && TiposDocumentosValePermitidos.Any())
            {
                // Divides the billing buttons from the voucher buttons. This separator is added
                // only when at least one voucher type is allowed.
                Menu_Facturacion.ItemLinks.Add(new BarItemLinkSeparator());

                #region Normales

                // The Manual filter, not the order of the combined list, puts automatic vouchers
                // before manual ones, and no separator is placed between the two groups.
                foreach (var tipoDoc in TiposDocumentosValePermitidos.Where(x => !x.TipoDocumento.Manual))
                {
                    // The name includes the document code and the currency code, so one voucher
                    // type in two currencies gets two buttons. For example, code VAL in USD gives
                    // DynamicVlN_NN_NNOMANUALN_NVALN_NUSD.
                    var name = "DynamicVlN_NN_NNOMANUALN_N" + tipoDoc.TipoDocumento.Codigo + "N_N" + tipoDoc.Moneda.Codigo;

                    if (BManager.Items.Where(x => x.Name == name).Any())
                        continue;

                    var item = new BarButtonItem
                    {
                        Name = name,
                        Content = tipoDoc.TipoDocumento.Nombre + " (" + tipoDoc.Moneda.Simbolo + ")",
                        CategoryName = MenuNames.Facturacion
                    };
                    item.ItemClick += SubMenu_ItemClick;
                    item.SetPermisosRequeridos("FACTURACION_MINORISTA");

                    if (tipoDoc.TipoDocumento.ImagenMenu != null)
                    {
                        // Looks up the voucher's image URL in the voucher batch, not the billing
                        // batch.
                        tipoDoc.TipoDocumento.ImagenMenu.ImageURL = url_imagenes_vales.GetValue(tipoDoc.TipoDocumento.IDImagenMenu.Value, (string)null);
                    }

                    var imageOrEmptyConvtr = new ImageOrEmptyImageConverter();
                    dynamic imageVM = imageOrEmptyConvtr.Convert(tipoDoc.TipoDocumento.ImagenMenu, typeof(BitmapImage), ImageConverterType.ReturnNullInVMIfEmpty, null);

                    if (imageVM is BitmapImage)
                    {
                        item.LargeGlyph = ((BitmapImage)imageVM).ScaleImage(32, 32);
                        item.Glyph = ((BitmapImage)imageVM).ScaleImage(MAX_DIF_SERVER_TIME_IN_HOURS, MAX_DIF_SERVER_TIME_IN_HOURS);
                    }
                    else if (imageVM is string)
                    {
                        var streamFile = UrlImageDownloader(imageVM) as byte[];
                        var bitmapImage = streamFile != null ? streamFile.ToBitmapImage() : null;
                        item.LargeGlyph = bitmapImage != null ? bitmapImage.ScaleImage(32, 32) : null;
                        item.Glyph = bitmapImage != null ? bitmapImage.ScaleImage(16, 16) : null;
                    }

                    // Voucher buttons never change DefaultBarItem; only billing buttons can become
                    // the default.
                    BManager.Items.Add(item);

                    var barItemLink = item.CreateLink();

                    barItemLink.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
                    barItemLink.UserGlyphAlignment = System.Windows.Controls.Dock.Left;
                    barItemLink.UserGlyphSize = GlyphSize.Small;

                    Menu_Facturacion.ItemLinks.Add(barItemLink);
                }

                #endregion

                #region Manuales

                foreach (var tipoDoc in TiposDocumentosValePermitidos.Where(x => x.TipoDocumento.Manual))
                {
                    // Differs from the automatic voucher name by MANUAL in place of NOMANUAL, so
                    // automatic and manual buttons for the same code and currency can both exist.
                    var name = "DynamicVlN_NN_NMANUALN_N" + tipoDoc.TipoDocumento.Codigo + "N_N" + tipoDoc.Moneda.Codigo;

                    if (BManager.Items.Where(x => x.Name == name).Any())
                        continue;

                    var item = new BarButtonItem
                    {
                        Name = name,
                        Content = tipoDoc.TipoDocumento.Nombre + " (" + tipoDoc.Moneda.Simbolo + ") " + Labels.Principal_TipoDocManualLabel,
                        CategoryName = MenuNames.Facturacion
                    };
                    item.ItemClick += SubMenu_ItemClick;
                    item.SetPermisosRequeridos("FACTURACION_MINORISTA");

                    if (tipoDoc.TipoDocumento.ImagenMenu != null)
                    {
                        tipoDoc.TipoDocumento.ImagenMenu.ImageURL = url_imagenes_vales.GetValue(tipoDoc.TipoDocumento.IDImagenMenu.Value, (string)null);
                    }

                    var imageOrEmptyConvtr = new ImageOrEmptyImageConverter();
                    dynamic imageVM = imageOrEmptyConvtr.Convert(tipoDoc.TipoDocumento.ImagenMenu, typeof(BitmapImage), ImageConverterType.ReturnNullInVMIfEmpty, null);

                    if (imageVM is BitmapImage)
                    {
                        item.LargeGlyph = ((BitmapImage)imageVM).ScaleImage(32, 32);
                        item.Glyph = ((BitmapImage)imageVM).ScaleImage(MAX_DIF_SERVER_TIME_IN_HOURS, MAX_DIF_SERVER_TIME_IN_HOURS);
                    }
                    else if (imageVM is string)
                    {
                        var streamFile = UrlImageDownloader(imageVM) as byte[];
                        var bitmapImage = streamFile != null ? streamFile.ToBitmapImage() : null;
                        item.LargeGlyph = bitmapImage != null ? bitmapImage.ScaleImage(32, 32) : null;
                        item.Glyph = bitmapImage != null ? bitmapImage.ScaleImage(16, 16) : null;
                    }

                    BManager.Items.Add(item);

                    var barItemLink = item.CreateLink();

                    barItemLink.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
                    barItemLink.UserGlyphAlignment = System.Windows.Controls.Dock.Left;
                    barItemLink.UserGlyphSize = GlyphSize.Small;

                    Menu_Facturacion.ItemLinks.Add(barItemLink);
                }

                #endregion
            }

            // The resume and delivery-note links are shown only when at least one billing type is
            // allowed, each placed after its own separator.
            if (TiposDocumentosFacturaPermitidos != null && TiposDocumentosFacturaPermitidos.Any())
            {
                Menu_Facturacion.ItemLinks.Add(new BarItemLinkSeparator());
                // These links point to submenu items that already exist, so the only new objects
                // are links; no new BarItem is registered.
                var barItemLink = SubMenu_Facturacion_Reanudar.CreateLink();
                barItemLink.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
                barItemLink.UserGlyphAlignment = System.Windows.Controls.Dock.Left;
                barItemLink.UserGlyphSize = GlyphSize.Small;
                Menu_Facturacion.ItemLinks.Add(barItemLink);

                Menu_Facturacion.ItemLinks.Add(new BarItemLinkSeparator());
                barItemLink = SubMenu_Facturacion_Remitos.CreateLink();
                barItemLink.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
                barItemLink.UserGlyphAlignment = System.Windows.Controls.Dock.Left;
                barItemLink.UserGlyphSize = GlyphSize.Small;
                Menu_Facturacion.ItemLinks.Add(barItemLink);
            }

            // The query links are added whether or not any billing or voucher types are allowed.
            Menu_Facturacion.ItemLinks.Add(new BarItemLinkSeparator());
            var barItemLink2 = SubMenu_Consultas_Facturas.CreateLink();
            barItemLink2.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
            barItemLink2.UserGlyphAlignment = System.Windows.Controls.Dock.Left;
            barItemLink2.UserGlyphSize = GlyphSize.Small;
            Menu_Facturacion.ItemLinks.Add(barItemLink2);

            barItemLink2 = SubMenu_Consultas_VerFactura.CreateLink();
            barItemLink2.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
            barItemLink2.UserGlyphAlignment = System.Windows.Controls.Dock.Left;
            barItemLink2.UserGlyphSize = GlyphSize.Small;
            Menu_Facturacion.ItemLinks.Add(barItemLink2);

            barItemLink2 = SubMenu_Consultas_Vales.CreateLink();
            barItemLink2.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
            barItemLink2.UserGlyphAlignment = System.Windows.Controls.Dock.Left;
            barItemLink2.UserGlyphSize = GlyphSize.Small;
            Menu_Facturacion.ItemLinks.Add(barItemLink2);

            barItemLink2 = SubMenu_Consultas_GiftCard.CreateLink();
            barItemLink2.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
            barItemLink2.UserGlyphAlignment = System.Windows.Controls.Dock.Left;
            barItemLink2.UserGlyphSize = GlyphSize.Small;
            Menu_Facturacion.ItemLinks.Add(barItemLink2);

            #region Stock

            // Delivery-note types for the stock menu are fetched with the same
            // automatic-then-manual pattern.
            var remitos = Facade.GetConfiguracionMenu(TipoDoc.Remito, true, false);
            var remitosManuales = Facade.GetConfiguracionMenu(TipoDoc.Remito, true, true);

            TiposDocumentosRemitoPermitidos = new List<ConfiguracionMenuPOS>(remitos.Concat(remitosManuales));

            // esFirst is reused here to control the single separator before the first manual
            // delivery note, not to pick a default button.
            esFirst = true;

            var listaRemitoIDs = TiposDocumentosRemitoPermitidos.Select(x => x.TipoDocumento.ImagenMenu.GetEntityID()).ToList();

            var url_imagenes2 = Facade.GetURLImages(listaRemitoIDs);

            if (TiposDocumentosRemitoPermitidos != null && TiposDocumentosRemitoPermitidos.Any())
            {
                foreach (var tipoDoc in TiposDocumentosRemitoPermitidos)
                {
                    // The name uses only the document code, without the currency, so a second
                    // configuration with the same code is skipped by the check below and only one
                    // button is made for it.
                    var name = DYNAMIC_REMITO_ITEM_PREFIX + tipoDoc.TipoDocumento.Codigo;

                    if (BManager.Items.Where(x => x.Name == name).Any())
                        continue;

                    // The button text puts "Nuevo" before the type name, and the button goes into
                    // the stock category, not the billing one.
                    var item = new BarButtonItem
                    {
                        Name = name,
                        Content = $"Nuevo {tipoDoc.TipoDocumento.Nombre}",
                        CategoryName = MenuNames.Stock
                    };
                    item.ItemClick += SubMenu_ItemClick;
                    // Delivery-note buttons require the REMITOS permission, not the billing one.
                    item.SetPermisosRequeridos("REMITOS");

                    if (tipoDoc.TipoDocumento.ImagenMenu != null)
                    {
                        tipoDoc.TipoDocumento.ImagenMenu.ImageURL = url_imagenes2.GetValue(tipoDoc.TipoDocumento.IDImagenMenu.Value, (string)null);
                    }

                    var imageOrEmptyConvtr = new ImageOrEmptyImageConverter();
                    dynamic imageVM = imageOrEmptyConvtr.Convert(tipoDoc.TipoDocumento.ImagenMenu, typeof(BitmapImage), ImageConverterType.ReturnNullInVMIfEmpty, null);

                    if (imageVM is BitmapImage)
                    {
                        item.LargeGlyph = ((BitmapImage)imageVM).ScaleImage(32, 32);
                        item.Glyph = ((BitmapImage)imageVM).ScaleImage(MAX_DIF_SERVER_TIME_IN_HOURS, MAX_DIF_SERVER_TIME_IN_HOURS);
                    }
                    else if (imageVM is string)
                    {
                        var streamFile = UrlImageDownloader(imageVM) as byte[];
                        var bitmapImage = streamFile != null ? streamFile.ToBitmapImage() : null;
                        item.LargeGlyph = bitmapImage != null ? bitmapImage.ScaleImage(32, 32) : null;
                        item.Glyph = bitmapImage != null ? bitmapImage.ScaleImage(16, 16) : null;
                    }

                    // As with billing, the combined list puts manual types last, so this separator
                    // splits automatic from manual delivery notes. It runs once, the first time a
                    // manual type is reached.
                    if (esFirst && tipoDoc.TipoDocumento.Manual)
                    {
                        SubMenu_StockRemitosMenu.ItemLinks.Add(new BarItemLinkSeparator());
                        esFirst = false;
                    }

                    BManager.Items.Add(item);

                    var barItemLink = item.CreateLink();

                    barItemLink.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
                    barItemLink.UserGlyphAlignment = System.Windows.Controls.Dock.Left;
                    barItemLink.UserGlyphSize = GlyphSize.Small;

                    // Delivery-note links go into the stock submenu, not the billing menu.
                    SubMenu_StockRemitosMenu.ItemLinks.Add(barItemLink);
                }
            }

            #endregion

            // Runs last, once all billing and stock items are in place.
            CreateMenuReportesCustom();
        }
    }
}
