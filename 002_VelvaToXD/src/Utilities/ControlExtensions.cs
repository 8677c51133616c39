using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace VelvaTo.XD.Utilities
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Returns every direct child first, then the descendants of each child. The result is lazy
        /// and re-walks the tree each time it is enumerated.
        /// </summary>
        public static IEnumerable<Control> GetDescendants(this Control control)
        {
            var controls = control.Controls.Cast<Control>();

            return controls.Concat(controls.SelectMany(c => GetDescendants(c)));
        }

        /// <summary>
        /// retrieves all controls of a specific type recursively within a control hierarchy.
        /// for instance, to get all TextBoxes
        /// GetAllControlsRecusrvive<TextBox>(form)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="control"></param>
        /// <returns></returns>
        public static IList<T> GetAllControlsRecusrvive<T>(Control control) where T : Control
        {
            var matches = new List<T>();
            foreach (Control childControl in control.Controls)
            {
                // A control that matches T is not searched further, so a T nested inside another T
                // is not returned. Only non-matching controls are descended into.
                if (childControl is T match)
                {
                    matches.Add(match);
                }
                else
                {
                    matches.AddRange(GetAllControlsRecusrvive<T>(childControl));
                }
            }
            return matches;
        }
    }
}
