using System.Linq;

using CLI;
using PostHog.Model;

namespace Logging
{
    /// <summary>
    /// Usage events of a product. Analytics is an outside service: the events are written to the engine's file log
    /// and sent nowhere.
    /// </summary>
    public class EventTracker
    {
        public enum Product
        {
            Revit,
            PointStreamCLI
        }

        /// <summary>
        /// The single shared instance.
        /// </summary>
        public static EventTracker Inst { get; } = new EventTracker();

        /// <summary>
        /// Null before Init and after Deinit; Capture drops events while it is null.
        /// </summary>
        private string _source;

        public void Init(Product product, string version)
        {
            // Example: Revit with "1.2" gives "Revit 1.2".
            _source = product + " " + version;
            Log.Write(LogLevel.Info, "Event tracking started for " + _source);
        }

        public void Deinit()
        {
            // A second Deinit does nothing.
            if (_source == null)
                return;
            Log.Write(LogLevel.Info, "Event tracking stopped for " + _source);
            _source = null;
        }

        public void Capture(string name)
        {
            Capture(name, null);
        }

        public void Capture(string name, Properties properties)
        {
            if (_source == null) // not started or stopped
                return;
            // Properties become " k=v, k=v"; none gives an empty string.
            var values = properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Log.Write(LogLevel.Info, "Event " + name + " (" + _source + ")" + values);
        }
    }
}
