/*
 * Holds a service name and a display name, both fixed at construction.
 */
namespace VelvaTo.SQLite.Views {
    public class ListItem {
        private readonly string _serviceName;
        private readonly string _displayName;

        public ListItem(string serviceName, string displayName) {
            _serviceName = serviceName;
            _displayName = displayName;
        }

        public string ServiceName {
            get { return _serviceName; }
        }

        public string DisplayName {
            get { return _displayName; }
        }

        /// <summary>
        /// String conversion yields only the display name, never the service name, and yields null
        /// if the item was constructed with a null display name.
        /// </summary>
        public override string ToString() {
            return DisplayName;
        }
    }
}
