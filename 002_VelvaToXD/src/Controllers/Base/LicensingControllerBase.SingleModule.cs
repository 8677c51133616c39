using System.Collections.Generic;

namespace VelvaTo.XD.Controllers.Base
{
    public abstract partial class LicensingControllerBase
    {
        /// <summary>
        /// A single module name is checked like a list of one, against the modules of the XD
        /// licence.
        /// </summary>
        public void GetSage(string moduleName)
        {
            GetSage(new List<string> { moduleName });
        }
    }
}
