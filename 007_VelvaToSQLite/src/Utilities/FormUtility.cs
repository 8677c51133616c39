/*
 * Applies shared settings to WinForms forms and Syncfusion grids. Init chooses the form icon from
 * the license setting whose app name matches the app's name, and SetDataGridSettings gives every
 * grid the same fixed options.
 */
using combit.ListLabel28;
using Syncfusion.WinForms.DataGrid;
using Syncfusion.WinForms.Controls;
using Syncfusion.WinForms.DataGrid.Enums;
using System;
using VelvaTo.SQLite.Interfaces;
using System.Drawing;
using System.Windows.Forms;
using VelvaTo.Core.Models;
using System.Linq;
using LicenseUtility = VelvaTo.SQLServer.Utilities.LicenseUtility;

namespace VelvaTo.SQLite.Utilities
{
    public class FormUtility
    {
        private readonly ISmartApp _smartApp;

        public FormUtility(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        public void Init(Form form)
        {
            // The name match ignores case, and First throws InvalidOperationException when no
            // setting matches.
            var licenseSettings = LicenseUtility.LicenseSettings.First(c => c.AppName.Equals(_smartApp._appName, StringComparison.OrdinalIgnoreCase));
            form.Icon = licenseSettings.SageLicensing ? Properties.Resources.sage_16x16 : Properties.Resources.sd_ico;
        }

        public static void SetDataGridSettings(SfDataGrid grid)
        {
            // With auto-generation off, callers must define the grid's columns themselves.
            grid.AutoGenerateColumns = false;
            grid.AllowSorting = true;
            grid.AllowFiltering = true;
            grid.AllowResizingColumns = true;
            grid.AutoGenerateRelations = false;

            // Fill stretches the columns across the grid's width.
            grid.AutoSizeColumnsMode = AutoSizeColumnsMode.Fill;

            grid.TableControl.HorizontalScroll.Value = 1;
            grid.TableControl.HorizontalScrollBarVisible = true;
            grid.TableControl.VerticalScroll.Value = 1;
            grid.TableControl.VerticalScrollBarVisible = true;
        }
    }
}
