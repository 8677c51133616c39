/*
 * Holds the settings for error reporting through the Sentry SDK: where events go, how they are
 * labelled, and whether reporting is on. Create fills unset values with defaults and clamps the
 * sample rate. The parameterless constructor with property setters applies none of that, so every
 * field left unset stays null, apart from SampleRate 1.0 and Enabled true.
 */
using System;

namespace VelvaTo.SQLite.Logging
{
    public class SentryConfiguration
    {
        private string _dsn;
        private string _environment;
        private string _release;
        private string _projectName;
        /// <summary>
        /// These two defaults take effect only for objects built through the constructor; Create
        /// always overwrites both.
        /// </summary>
        private double _sampleRate = 1.0;
        private bool _enabled = true;
        private string _serverName;
        private string _userId;
        private string _machineId;
        private string _sageProduct;
        private string _sageCompanyId;

        public string Dsn
        {
            get => _dsn;
            set => _dsn = value;
        }

        public string Environment
        {
            get => _environment;
            set => _environment = value;
        }

        public string Release
        {
            get => _release;
            set => _release = value;
        }

        public string ProjectName
        {
            get => _projectName;
            set => _projectName = value;
        }

        public double SampleRate
        {
            get => _sampleRate;
            set => _sampleRate = value;
        }

        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public string ServerName
        {
            get => _serverName;
            set => _serverName = value;
        }

        public string UserId
        {
            get => _userId;
            set => _userId = value;
        }

        public string MachineId
        {
            get => _machineId;
            set => _machineId = value;
        }

        public string SageProduct
        {
            get => _sageProduct;
            set => _sageProduct = value;
        }

        public string SageCompanyId
        {
            get => _sageCompanyId;
            set => _sageCompanyId = value;
        }

        public SentryConfiguration()
        {
        }

        /// <summary>
        /// Builds a filled-in configuration. A null release becomes "unknown", null server and
        /// machine names fall back to the local machine name, and a null user falls back to the
        /// current Windows account. The sample rate is clamped into 0..1, so 1.5 becomes 1.0 and
        /// -0.2 becomes 0.0.
        /// </summary>
        public static SentryConfiguration Create(
            string dsn,
            string projectName,
            string environment = "production",
            string release = null,
            double sampleRate = 1.0,
            bool enabled = true,
            string serverName = null,
            string userId = null,
            string machineId = null,
            string sageProduct = null,
            string sageCompanyId = null)
        {
            return new SentryConfiguration
            {
                Dsn = dsn,
                ProjectName = projectName,
                Environment = environment,
                Release = release ?? "unknown",
                SampleRate = Math.Max(0.0, Math.Min(1.0, sampleRate)),
                Enabled = enabled,
                ServerName = serverName ?? System.Environment.MachineName,
                UserId = userId ?? GetCurrentUser(),
                MachineId = machineId ?? System.Environment.MachineName,
                SageProduct = sageProduct,
                SageCompanyId = sageCompanyId
            };
        }

        /// <summary>
        /// Any failure while reading the Windows identity, or a null identity or name, gives
        /// "unknown", so Create does not throw here.
        /// </summary>
        private static string GetCurrentUser()
        {
            try
            {
                return System.Security.Principal.WindowsIdentity.GetCurrent()?.Name ?? "unknown";
            }
            catch
            {
                return "unknown";
            }
        }

        /// <summary>
        /// Shows only the project, environment, release and enabled flag; the DSN and the user,
        /// machine and company fields are left out.
        /// </summary>
        public override string ToString()
        {
            return $"SentryConfiguration(ProjectName={ProjectName}, Environment={Environment}, Release={Release}, Enabled={Enabled})";
        }
    }
}
