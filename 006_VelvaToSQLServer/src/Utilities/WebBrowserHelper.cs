using Microsoft.Win32;
using System;

namespace VelvaTo.SQLServer.Utilities
{
    public static class WebBrowserHelper
    {
        public enum RegeditStatus
        {
            Created,
            Exists,
            Error,
        }

        /// <summary>
        /// Trova la versione del WebBrowser embedded e la ritorna moltiplicata per 1000 ed incrementata di 1
        /// </summary>
        public static int GetEmbVersion()
        {
            int ver = GetBrowserVersion();
            // This also covers 0, which means no version was found, so a missing installation
            // throws here as well.
            if (ver >= 9)
            {
                // For example, version 11 gives 11001 and version 9 gives 9001.
                return ver * 1000 + 1;
            }
            else
            {
                throw new Exception("Si sta usando una versione troppo vecchia di Internet Explorer");
            }
        }

        /// <summary>
        /// Funzione statica per impostare il registro per la compatibilità.
        /// Usage: WebBrowserHelper.FixBrowserVersion("MyApplication");
        /// </summary>
        /// <param name="appName">Il nome del file eseguibile (senza estensione)</param>
        /// <returns>Created se il valore è stato creato, Exists se esisteva già, Error se è avvenuto un errore</returns>
        public static RegeditStatus FixBrowserVersion(string appName)
        {
            // GetEmbVersion runs outside the try block, so an old or missing browser throws
            // instead of returning Error.
            return FixBrowserVersion(appName, GetEmbVersion());
        }

        /// <summary>
        /// Funzione statica per impostare il registro per la compatibilità.
        /// Usage: WebBrowserHelper.FixBrowserVersion("MyApplication", 9999);
        /// </summary>
        /// <param name="appName">Il nome del file eseguibile (senza estensione)</param>
        /// <param name="ieVer">La versione di Internet Explorer</param>
        /// <returns>Created se il valore è stato creato, Exists se esisteva già, Error se è avvenuto un errore</returns>
        public static RegeditStatus FixBrowserVersion(string appName, int ieVer)
        {
            // The value name is the executable file name, so appName must match it exactly before
            // ".exe" is appended.
            return FixBrowserVersion(@"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", appName + ".exe", ieVer);
        }

        /// <summary>
        /// Funzione statica per impostare il registro per la compatibilità
        /// </summary>
        /// <param name="RegPath">Path di registro per la compatibilità. Deve essere FEATURE_BROWSER_EMULATION ma può essere personalizzato</param>
        /// <param name="AppName">Il nome del file eseguibile (incluso di estensione)</param>
        /// <param name="IE_Ver">Versione di Internet Explorer da forzare. 9999 force Internet Explorer 11. 9000 force Internet Explorer 9</param>
        /// <returns>Created se il valore è stato creato, Exists se esisteva già, Error se è avvenuto un errore</returns>
        private static RegeditStatus FixBrowserVersion(string RegPath, string AppName, int IE_Ver)
        {
            RegeditStatus risultato = RegeditStatus.Exists;

            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    object o = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + RegPath + @"\", AppName, null);
                    // The value is written only when it is absent. An existing value is never
                    // overwritten, even if it holds a different version.
                    if (o == null)
                    {
                        // Passing an int makes SetValue store a DWORD value.
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + RegPath + @"\", AppName, IE_Ver);
                        risultato = RegeditStatus.Created;
                    }
                    else
                    {
                        Console.WriteLine("Il valore del registro " + AppName + " esiste già ed è " + (o != null ? o.ToString() : null));
                        risultato = RegeditStatus.Exists;
                    }
                }
                else
                {
                    object o = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + RegPath + @"\", AppName, null);
                    if (o == null)
                    {
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + RegPath + @"\", AppName, IE_Ver);
                        risultato = RegeditStatus.Created;
                    }
                    else
                    {
                        Console.WriteLine("Il valore del registro " + AppName + " esiste già ed è " + (o != null ? o.ToString() : null));
                        risultato = RegeditStatus.Exists;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
                risultato = RegeditStatus.Error;
            }
            return risultato;
        }

        /// <summary>
        /// Funzione per leggere dal registro la versione di IE installata nel sistema
        /// </summary>
        /// <returns>La versione principale più alta trovata, 0 se non trovata</returns>
        public static int GetBrowserVersion()
        {
            string keyIE = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer";
            string[] key32Vals = new string[] { "svcVersion", "svcUpdateVersion", "Version", "W2kVersion" };

            int maxVer = 0;
            for (int i = 0; i < key32Vals.Length; i++)
            {
                // A missing value falls back to "0", which parses to 0 and so never raises the
                // maximum.
                string objVal = Convert.ToString(Registry.GetValue(keyIE, key32Vals[i], "0"));
                if (objVal != null)
                {
                    // Only the major part is kept, so "11.0.9600" becomes 11. A leading dot gives
                    // pos 0 and leaves the whole string, which then fails TryParse and is skipped.
                    int pos = objVal.IndexOf('.');
                    if (pos > 0)
                    {
                        objVal = objVal.Substring(0, pos);
                    }
                    int verVal = 0;
                    if (int.TryParse(objVal, out verVal))
                    {
                        // The highest major version across all four values wins, so one stale
                        // entry cannot lower the result.
                        maxVer = Math.Max(maxVer, verVal);
                    }
                }
            }
            return maxVer;
        }
    }
}
