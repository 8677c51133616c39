namespace VelvaTo.SQLServer.Views.Component
{
    /// <summary>
    /// The app's combo box, registered in the Unity container.
    /// </summary>
    public class ComboBox : System.Windows.Forms.ComboBox
    {
    }
}
