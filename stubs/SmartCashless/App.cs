// Stands in for the cashless payment library's startup module: the app starts it with the modules of
// the assemblies its program references; it makes the profile table ready in the app's database.
using System;
using SmartDigit.SmartCashless.Sage.Helpers;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Models;

namespace SmartDigit.SmartCashless.Sage
{
    public class App : IStartupModule
    {
        private readonly ISmartApp _smartApp;

        public App(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        public bool Initialize(StartupModule moduleParameters)
        {
            try
            {
                new ProviderHelper(_smartApp).ReadProfilesDataBase(false);
                return true;
            }
            catch (Exception ex)
            {
                _smartApp?.Logger?.Error(ex, "Payment profiles could not be read");
                return false;
            }
        }
    }
}
