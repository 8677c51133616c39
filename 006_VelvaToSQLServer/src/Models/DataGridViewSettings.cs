using CustomDataGridView.Lib.Models;
using System.Collections.Generic;

namespace VelvaTo.SQLServer.Models
{
    /// <summary>
    /// Saved grid layouts for one workstation, each layout identified by the grid's name.
    /// </summary>
    public class DataGridViewSettings
    {
        public List<DataGridViewSettingsList> DataGridViewSettingsLists { get; set; } = new List<DataGridViewSettingsList>();
        public short WorkstationID { get; set; }
    }

    /// <summary>
    /// Pairs a grid name with its stored configuration.
    /// </summary>
    public class DataGridViewSettingsList
    {
        public string Name { get; set; }
        public DataGridViewConfiguration DataGridViewConfiguration { get; set; }
    }
}
