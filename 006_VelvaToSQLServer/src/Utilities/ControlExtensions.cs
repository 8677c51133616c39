/*
 * Two ways of collecting the controls beneath a parent: one lazily walks the whole tree, and the
 * other gathers controls of a given type but stops descending at each match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace VelvaTo.SQLServer.Utilities
{
    public static class ControlExtensions
    {
        //to find all child controls

        public static IEnumerable<Control> GetDescendants(this Control control)
        {
            IEnumerable<Control> controls = control.Controls.Cast<Control>();

            // The result is lazy and yields all direct children first, then each child's
            // descendants in turn.
            return controls.Concat(controls.SelectMany(c => c.GetDescendants()));
        }

        //to find all child controls
        public static IList<T> GetAllControlsRecusrvive<T>(Control control) where T : Control
        {
            List<T> controls = new List<T>();

            foreach (Control childControl in control.Controls)
            {
                T match = childControl as T;
                // A matching control's own children are not searched, so a match nested inside
                // another match is not returned.
                if (match != null)
                {
                    controls.Add(match);
                }
                else
                {
                    controls.AddRange(GetAllControlsRecusrvive<T>(childControl));
                }
            }

            return controls;
        }
    }
}
