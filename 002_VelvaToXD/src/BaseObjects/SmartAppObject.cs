using VelvaTo.XD.Controllers;

namespace VelvaTo.XD.BaseObjects
{
    /// <summary>
    /// Represents a base class for SmartApp objects.
    /// </summary>
    public class SmartAppObject
    {
        /// <summary>
        /// Gets the SmartApp instance associated with this object.
        /// </summary>
        /// <value>The SmartApp instance.</value>
        public Interfaces.ISmartApp SmartApp => UnityController.SmartApp;
    }
}
