/*
 * Sets up forms and grids: an instance method picks a form's icon from the license setting
 * matching the injected app's name, and a static method applies one fixed configuration to a
 * Syncfusion data grid.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Syncfusion.WinForms.DataGrid;
using Syncfusion.WinForms.DataGrid.Enums;

namespace VelvaTo.SQLServer.Utilities
{
    using VelvaTo.SQLServer.Interfaces;
    using VelvaTo.Core.Models;
    using Api.Swagger;

    public class FormUtility
    {
        private readonly ISmartApp _smartApp;

        public FormUtility(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        public void Init(Form form)
        {
            // Matching ignores case; First throws InvalidOperationException when no license
            // setting has this app name.
            var licenseSetting = LicenseUtility.LicenseSettings.First(_ => _.AppName.Equals(_smartApp._appName, StringComparison.OrdinalIgnoreCase));
            form.Icon = licenseSetting.SageLicensing ? LocalizedResources.sage_16x16 : LocalizedResources.sd_ico;
        }

        public static void SetDataGridSettings(SfDataGrid grid)
        {
            // With auto-generation off, the caller must define columns and relations. Column
            // widths fit all cells, and the last column fills any leftover width.
            grid.AutoGenerateColumns = false;
            grid.AllowSorting = true;
            grid.AllowFiltering = true;
            grid.AllowResizingColumns = true;
            grid.AutoGenerateRelations = false;
            grid.AutoSizeColumnsMode = AutoSizeColumnsMode.AllCellsWithLastColumnFill;
            grid.TableControl.HorizontalScroll.Value = 1;
            grid.TableControl.HorizontalScrollBarVisible = true;
            grid.TableControl.VerticalScroll.Value = 1;
            grid.TableControl.VerticalScrollBarVisible = true;
        }
    }
}
