using System.Net;
using System.Windows.Forms;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Utilities;
using VelvaTo.DataProvider.Interfaces;
using VelvaTo.Oracle;
using VelvaTo.Oracle.Controllers;
using VelvaTo.Oracle.Models;
using static VelvaTo.Core.Enums.Enums;

namespace VelvaTo.DataProvider.Forms.UserControls
{
    /// <summary>
    /// Settings of the Oracle provider: host, port, service or data source, login and schema.
    /// </summary>
    public partial class ConfigOracle : UserControl, IConfig
    {
        public ConfigOracle()
        {
            InitializeComponent();
        }

        public void LoadInfo()
        {
            var parameters = ConfigController.ReadConfigParameters(IniFileController.GetInstance());
            TxtHost.Text = parameters.Host;
            TxtPort.Text = parameters.Port.ToString();
            TxtOracleServiceName.Text = parameters.OracleServiceName;
            TxtDataSource.Text = parameters.DataSource;
            TxtUsername.Text = parameters.Username;
            TxtPassword.Text = parameters.Password;
            TxtSchema.Text = parameters.Schema;
        }

        /// <summary>
        /// A port that is not a number gives 1521, as when it is read from the ini.
        /// </summary>
        public object GetParameters()
        {
            return new ConfigParameters
            {
                DatabaseType = DatabaseTypeUniversal.Oracle,
                Host = TxtHost.Text,
                Port = int.TryParse(TxtPort.Text, out int port) ? port : 1521,
                OracleServiceName = TxtOracleServiceName.Text,
                DataSource = TxtDataSource.Text,
                Username = TxtUsername.Text,
                Password = TxtPassword.Text,
                Schema = TxtSchema.Text
            };
        }

        public SmartResponse Verify(string appName, object parameters)
        {
            return VerifyCore(appName, (ConfigParameters)parameters);
        }

        /// <summary>
        /// Verifies the settings with the provider's engine. On success the provider stores them
        /// (its keys, DatabaseType among them, are the ones the start reads) and Data holds the app;
        /// otherwise the engine's status comes back with its text in Message.
        /// </summary>
        public static SmartResponse VerifyCore(string appName, ConfigParameters parameters)
        {
            var smartApp = new SmartApp { _appName = appName, Parameters = parameters };
            smartApp.Engine = new Engine(smartApp);
            var response = smartApp.Engine.Initialize(parameters);
            if (response.Status != HttpStatusCode.OK)
            {
                return new SmartResponse { Status = response.Status, Message = response.Data as string };
            }

            ConfigController.SetLocalConfig(parameters);
            return new SmartResponse { Status = HttpStatusCode.OK, Message = response.Data as string, Data = smartApp };
        }
    }
}
