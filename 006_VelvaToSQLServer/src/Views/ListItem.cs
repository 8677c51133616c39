/*
 * Holds a fixed service name with a display name; formatting the item as text yields the display
 * name, while the service name stays readable.
 */
namespace VelvaTo.SQLServer.Views
{
    public class ListItem
    {
        private readonly string m_serviceName;
        private readonly string m_displayName;

        /// <summary>
        /// Neither argument is checked, so nulls are stored as given and ToString then returns
        /// null.
        /// </summary>
        public ListItem(string serviceName, string displayName)
        {
            m_serviceName = serviceName;
            m_displayName = displayName;
        }

        public string ServiceName => m_serviceName;

        public string DisplayName => m_displayName;

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
