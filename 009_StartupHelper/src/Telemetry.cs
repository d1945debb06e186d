using System;
using System.Collections.Generic;
using System.Linq;

namespace StartupHelper
{
    /// <summary>
    /// Telemetry of one source, written through <see cref="System.Diagnostics.Trace"/>.
    /// </summary>
    internal class Telemetry
    {
        private readonly object source_;

        public Telemetry(object source) => source_ = source;

        /// <summary>
        /// Writes an event with the properties that <paramref name="fill"/> sets.
        /// </summary>
        public static void Trace(object source, Action<IDictionary<string, string>> fill)
        {
            var properties = new SortedDictionary<string, string>();
            fill(properties);
            System.Diagnostics.Trace.TraceInformation("{0}: {1}", source.GetType().Name, string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")));
        }

        public void Exception(Exception exception) => System.Diagnostics.Trace.TraceError("{0}: {1}", source_.GetType().Name, exception);
    }
}
