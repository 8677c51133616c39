/*
 * Applies shared appearance settings to the application's forms and data grids. An instance sets a
 * form's icon from the license entry whose app name matches the app's name. A static method sets
 * up a Syncfusion grid for caller-defined columns, sorting, filtering and resizing, with both
 * scroll bars shown.
 */
using VelvaTo.Core.Models;
using VelvaTo.Oracle.Interfaces;
using VelvaTo.Oracle.Models.Localization;
using VelvaTo.Oracle.Properties;
using Syncfusion.WinForms.Controls;
using Syncfusion.WinForms.DataGrid;
using Syncfusion.WinForms.DataGrid.Enums;
using System;
using System.Linq;
using System.Windows.Forms;
using LicenseUtility = VelvaTo.SQLServer.Utilities.LicenseUtility;

namespace VelvaTo.Oracle.Utilities {
    public class FormUtility {
        private ISmartApp _SmartApp;

        public FormUtility(ISmartApp smartApp) {
            _SmartApp = smartApp;
        }

        public void Init(Form form)
        {
            // First throws InvalidOperationException when no setting matches, so Init needs a
            // license entry for this app name (compared ignoring case).
            var LicenseSetting = LicenseUtility.LicenseSettings.First(x => x.AppName.Equals(_SmartApp._appName, StringComparison.OrdinalIgnoreCase));

            form.Icon = LicenseSetting.SageLicensing ? Resources.sage_16x16 : Resources.sd_ico;
        }

        public static void SetDataGridSettings(SfDataGrid grid) {
            // With auto-generation off, the grid shows only columns the caller adds.
            grid.AutoGenerateColumns = false;
            grid.AllowSorting = true;
            grid.AllowFiltering = true;
            grid.AllowResizingColumns = true;
            grid.AutoGenerateRelations = false;
            // Fill stretches the columns to span the grid's width.
            grid.AutoSizeColumnsMode = AutoSizeColumnsMode.Fill;
            grid.TableControl.HorizontalScroll.Value = 1;
            grid.TableControl.HorizontalScrollBarVisible = true;
            grid.TableControl.VerticalScroll.Value = 1;
            grid.TableControl.VerticalScrollBarVisible = true;
        }
    }
}
