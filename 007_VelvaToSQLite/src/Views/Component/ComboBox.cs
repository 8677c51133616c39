namespace VelvaTo.SQLite.Views.Component
{
    /// <summary>
    /// The combo box the views use; registered in the Unity container.
    /// </summary>
    public class ComboBox : System.Windows.Forms.ComboBox
    {
    }
}
