using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace VelvaTo.SQLite.Utilities
{
    public static class TabControlUtility
    {
        #region Public Methods

        /// <summary>
        /// Every child control of the user control must be a Panel, or the cast throws
        /// InvalidCastException, leaving the pages already added in place.
        /// </summary>
        public static void AddTabFromUC(ref TabControl tabControl, ref UserControl onFormUserControl)
        {
            List<Control> controls = new List<Control>();
            //On ajoute les controls à la collection
            controls.AddRange((from Control control in onFormUserControl.Controls select control).OfType<Control>());
            //On itère dans cette collection
            foreach (Control control in controls)
            {
                //On cast les Controls en Panel
                Panel panel = (Panel)control;
                // On ajoute un Tabs on passant le nom du Panel
                tabControl.TabPages.Add(panel.AccessibleName);
                //On donne une couleur de fond au Tabs
                tabControl.TabPages[tabControl.TabPages.Count - 1].BackColor = System.Drawing.Color.White;

                //On ajoute le control dans le Tabs
                tabControl.TabPages[tabControl.TabPages.Count - 1].Controls.Add(panel);

                //On définit les position par défaut
                panel.Left = 3;
                panel.Top = 6;
                // Runs again on every pass but sets the same fixed size each time; with no panels
                // it never runs.
                onFormUserControl.Width = 700;
                onFormUserControl.Height = 500;
            }
        }

        public static void Visibility(ref TabControl tabControl, bool visible)
        {
            tabControl.Visible = visible;
        }

        #endregion Public Methods
    }
}
