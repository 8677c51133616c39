/*
 * Starts the application object. Init first tries the saved configuration silently through
 * LocalConfigVerifier. If that fails and a user session is interactive, it falls back to the
 * Config dialog. Either way, a successful result gets this service's API keys and displayErrors
 * flag and is then initialized with the same parameters. xAPIKeys and displayErrors must be set
 * before Init, because they are copied only at that moment.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Models;
using VelvaTo.DataProvider.Forms;

namespace VelvaTo.DataProvider
{
    public class Service
    {
        public ISmartApp SmartApp { get; set; }
        public List<string> xAPIKeys { get; set; } = new List<string>();
        public bool displayErrors { get; set; } = true;
        /// <summary>
        /// True only when SmartApp exists and reports both a valid configuration and a valid
        /// license; a null SmartApp gives false.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                if (!(SmartApp?.IsValidConfig ?? false))
                {
                    return false;
                }

                if (!(SmartApp?.IsValidLicense ?? false))
                {
                    return false;
                }

                return true;
            }
        }
        public void Init(SmartAppInitParameters smartAppInitParameters)
        {
            if (smartAppInitParameters is null)
            {
                throw new ArgumentNullException(nameof(smartAppInitParameters));
            }

            var verifyResponse  = LocalConfigVerifier.Verify(smartAppInitParameters.AppName);

            if(verifyResponse?.Status == HttpStatusCode.OK)
            {
                SmartApp = verifyResponse.Data as ISmartApp;
                // AddRange copies the current entries, so keys added to xAPIKeys after Init never
                // reach SmartApp.
                SmartApp.xAPIKeys.AddRange(xAPIKeys);
                SmartApp.displayErrors = displayErrors;
                SmartApp.Init(smartAppInitParameters);
            }
            else if (Environment.UserInteractive)
            {
                // Reached only in an interactive session; in a non-interactive one a failed
                // verification returns without touching SmartApp, and a cancelled dialog does the
                // same.
                using (var configView = new Config(smartAppInitParameters))
                {
                    if (configView.ShowDialog() == DialogResult.OK)
                    {
                        SmartApp = configView.SmartApp;
                        SmartApp.xAPIKeys.AddRange(xAPIKeys);
                        SmartApp.displayErrors = displayErrors;
                        SmartApp.Init(smartAppInitParameters);
                    }
                }
            }
        }
    }
}
