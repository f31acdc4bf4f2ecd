using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>
    /// Under Mono the MDI window manager of a child form stays subscribed to the form's events when
    /// the form leaves its MDI parent (MdiParent = null), and those handlers then throw on the gone
    /// parent: they are removed before. Nothing to do on .NET.
    /// </summary>
    internal static class MonoMdi
    {
        public static void DetachManager(Form form)
        {
            if (Type.GetType("Mono.Runtime") == null)
                return;
            var events = (EventHandlerList)typeof(Component).GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form, null);
            foreach (string name in new[] { "LocationChangedEvent", "SizeChangedEvent", "TextChangedEvent", "VisibleChangedEvent" })
            {
                FieldInfo field = typeof(Control).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
                object key = field == null ? null : field.GetValue(null);
                Delegate handler = key == null ? null : events[key];
                if (handler == null)
                    continue;
                foreach (Delegate d in handler.GetInvocationList())
                    if (d.Target != null && d.Target.GetType().Name == "MdiWindowManager")
                        events.RemoveHandler(key, d);
            }
        }
    }
}
