// Stand-in for NLog.Windows.Forms' MessageBoxTarget: shows each log event's rendered Layout in a MessageBox
// titled with the rendered Caption.
using System.Windows.Forms;
using NLog;
using NLog.Layouts;
using NLog.Targets;

namespace NLog.Windows.Forms
{
    [Target("MessageBox")]
    public sealed class MessageBoxTarget : TargetWithLayout
    {
        public Layout Caption { get; set; } = "NLog";

        protected override void Write(LogEventInfo logEvent)
        {
            MessageBox.Show(RenderLogEvent(Layout, logEvent), RenderLogEvent(Caption, logEvent));
        }
    }
}
