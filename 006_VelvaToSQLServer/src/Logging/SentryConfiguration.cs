using System;

namespace VelvaTo.SQLServer.Logging
{
    /// <summary>
    /// Configuration pour Sentry.io
    /// </summary>
    public class SentryConfiguration
    {
        // ======================== Propriétés ========================
        
        /// <summary>
        /// DSN (Data Source Name) Sentry - Identifiant unique du projet
        /// </summary>
        public string Dsn { get; set; }
        
        /// <summary>
        /// Environnement (production, staging, development)
        /// </summary>
        public string Environment { get; set; }
        
        /// <summary>
        /// Version du release (pour tracking déploiement)
        /// </summary>
        public string Release { get; set; }
        
        /// <summary>
        /// Nom du projet
        /// </summary>
        public string ProjectName { get; set; }
        
        /// <summary>
        /// Taux d'échantillonnage des traces (0.0 à 1.0)
        /// 0 = pas de traces, 1 = toutes les traces
        /// </summary>
        public double SampleRate { get; set; } = 1.0; // 100% par défaut
        
        /// <summary>
        /// Activation/désactivation de Sentry
        /// </summary>
        public bool Enabled { get; set; } = true;
        
        /// <summary>
        /// Nom du serveur
        /// </summary>
        public string ServerName { get; set; }
        
        /// <summary>
        /// Identifiant utilisateur (optionnel)
        /// </summary>
        public string UserId { get; set; }
        
        /// <summary>
        /// Identifiant machine
        /// </summary>
        public string MachineId { get; set; }
        
        /// <summary>
        /// Produit Sage (Gestion Commerciale, Compta, etc.)
        /// </summary>
        public string SageProduct { get; set; }
        
        /// <summary>
        /// Identifiant dossier Sage (IdDossier)
        /// </summary>
        public string SageCompanyId { get; set; }
        
        // ======================== Méthodes ========================
        
        /// <summary>
        /// Crée une instance de configuration par défaut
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
            // Out-of-range rates are clamped to 0–1: 1.5 becomes 1, and -0.2 becomes 0. A null
            // release, server name, machine name or user falls back to "Unknown", the machine
            // name, or the current Windows user, so these tags are filled in. Creating the object
            // directly skips all of these defaults.
            return new SentryConfiguration
            {
                Dsn = dsn,
                ProjectName = projectName,
                Environment = environment,
                Release = release ?? "Unknown",
                SampleRate = Math.Max(0, Math.Min(1, sampleRate)),
                Enabled = enabled,
                ServerName = serverName ?? System.Environment.MachineName,
                UserId = userId ?? GetCurrentWindowsUser(),
                MachineId = machineId ?? System.Environment.MachineName,
                SageProduct = sageProduct,
                SageCompanyId = sageCompanyId
            };
        }
        
        /// <summary>
        /// Récupère l'utilisateur Windows actuel
        /// </summary>
        private static string GetCurrentWindowsUser()
        {
            try
            {
                return System.Security.Principal.WindowsIdentity.GetCurrent()?.Name ?? "Unknown";
            }
            catch
            {
                return "Unknown";
            }
        }
        
        /// <summary>
        /// String representation de la config
        /// </summary>
        public override string ToString()
        {
            // The DSN is left out of the text, so logging this string does not reveal it.
            return $"Sentry[{ProjectName}] Env={Environment} Release={Release} Enabled={Enabled}";
        }
    }
}
