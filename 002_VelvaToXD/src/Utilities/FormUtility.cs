/*
 * Shared form setup: an app-specific window icon and a common SfDataGrid configuration.
 */
using VelvaTo.XD.Interfaces;
using VelvaTo.Core.Localization;
using SmartSettings.Win;
using Syncfusion.WinForms.Controls;
using Syncfusion.WinForms.DataGrid.Enums;
using System;
using System.Linq;
using System.Windows.Forms;
using Syncfusion.WinForms.DataGrid;
using SmartSettings.Common;

using XDPeople.Utils.WinForms;
using VelvaTo.Core.Controllers;
using VelvaTo.XD.Helpers;
using Microsoft.Win32;

namespace VelvaTo.XD.Utilities
{
    public class FormUtility
    {
        private ISmartApp SmartApp;
        public FormUtility(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        /// <summary>
        /// Finds the app's entry by case-insensitive name and throws InvalidOperationException when
        /// there is none. The entry's licensing flag picks between the two icons.
        /// </summary>
        public void Init(Form form)
        {
            var licenseSettings = LicenseUtility.LicenseSettings.First(x => x.AppName.Equals(SmartApp._appName, StringComparison.OrdinalIgnoreCase));

            form.Icon = licenseSettings.SageLicensing ? Properties.Resources.sage_16x16 : Properties.Resources.sd_ico;
        }

        /// <summary>
        /// Columns must be defined by the caller because automatic column and relation generation
        /// is off. Columns fill the grid width, and both scroll bars are shown.
        /// </summary>
        public static void SetDataGridSettings(SfDataGrid grid)
        {
            grid.AutoGenerateColumns = false;
            grid.AllowSorting = true;
            grid.AllowFiltering = true;
            grid.AllowResizingColumns = true;
            grid.AutoGenerateRelations = false;
            grid.AutoSizeColumnsMode = AutoSizeColumnsMode.Fill;
            grid.TableControl.HorizontalScroll.Value = 1;
            grid.TableControl.HorizontalScrollBarVisible = true;
            grid.TableControl.VerticalScroll.Value = 1;
            grid.TableControl.VerticalScrollBarVisible = true;
        }
    }
}
