using System.Collections.Generic;

namespace ARM.UI
{
    /// <summary>The settings of an object of the configuration: its node's parameters (t_nodeparam) by name.</summary>
    public class SettingsObject
    {
        public int NodeId;
        public Dictionary<string, string> Params = new Dictionary<string, string>();
    }
}
