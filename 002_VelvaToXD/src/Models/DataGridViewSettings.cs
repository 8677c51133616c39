/*
 * Holds saved grid layouts for one workstation: a WorkstationID plus a list that ties each Name to
 * one DataGridViewConfiguration.
 */
using CustomDataGridView.Lib.Models;
using System.Collections.Generic;

namespace VelvaTo.XD.Models;

public class DataGridViewSettings
{
    #region OBJECTS
    public List<DataGridViewSettingsList> DataGridViewSettingsLists { get; set; } = new List<DataGridViewSettingsList>();
    #endregion
    #region VARIABLES
    public short WorkstationID { get; set; }
    #endregion
}

public class DataGridViewSettingsList
{
    #region VARIABLES
    public string Name { get; set; }
    public DataGridViewConfiguration DataGridViewConfiguration { get; set; }
    #endregion
}
