// Stand-in for the PostHog analytics client: the event properties its callers build.
using System.Collections.Generic;

namespace PostHog.Model
{
    /// <summary>Named values sent along with a tracked event.</summary>
    public class Properties : Dictionary<string, object>
    {
        /// <summary>Sets the value of a property and returns these properties, so calls can be chained.</summary>
        public Properties SetEventProperty(string name, object value)
        {
            this[name] = value;
            return this;
        }
    }
}
