using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace VelvaTo.SQLServer.Utilities
{
    public static class TabControlUtility
    {
        /// <summary>
        /// Creates a tab for each user control panel created
        /// </summary>
        /// <param name="tabControl"></param>
        /// <param name="onFormUserControl"></param>

        public static void AddTabFromUC(ref TabControl tabControl, ref UserControl onFormUserControl)
        {
            //
            // Agregar controladores para cada tab (pestaña)
            //
            List<Control> tabList = new List<Control>();
            // The children are copied to a list first because adding a panel to a tab page removes
            // it from Controls while the loop runs.
            tabList.AddRange(onFormUserControl.Controls.OfType<Control>());

            foreach (var panel in tabList)
            {
                //
                // Por cada panel (tab) agregar la pestaña y hospedar el panel respectivo
                //

                tabControl.TabPages.Add(((Panel)panel).AccessibleName);
                // The page just added is always the last one, so Count - 1 finds it.
                tabControl.TabPages[tabControl.TabPages.Count - 1].BackColor = Color.White;
                tabControl.TabPages[tabControl.TabPages.Count - 1].Controls.Add(panel);
                panel.Left = 3;
                panel.Top = 6;
                // The control is resized to 700 by 500 on every pass, which gives the same result
                // as doing it once.
                onFormUserControl.Width = 700; //No afecta el ancho de la PESTAÑA
                onFormUserControl.Height = 500; //No afecta el alto de la pestaña
            }
        }

        public static void Visibility(ref TabControl tabControl, bool visible)
        {
            tabControl.Visible = visible;
        }
    }
}
