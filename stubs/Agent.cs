// Stand-in for the agent framework's IAgent and for the agent program that hands it to a plug-in:
// it keeps plug-ins, dynamic values and event handlers, and raises an event to its handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Common
{
    public class EventManagerArgs : EventArgs
    {
        public object Tag { get; set; }
    }

    public delegate void EventManagerHandler(object sender, EventManagerArgs e);
}

namespace Torritix.Client.Framework.Interfaces
{
    public interface IAgent
    {
        void RegisterForEvent(string eventId, EventManagerHandler handler);

        object FindPluginByType(Type pluginType);

        object DynamicValueGet(string name, Type valueType);

        void DynamicValueSet(string name, object value);
    }

    public class Agent : IAgent
    {
        private readonly object _lock = new object();
        private readonly List<object> _plugins = new List<object>();
        private readonly Dictionary<string, object> _dynamicValues = new Dictionary<string, object>();
        private readonly Dictionary<string, EventManagerHandler> _handlers = new Dictionary<string, EventManagerHandler>();

        public void AddPlugin(object plugin)
        {
            lock (_lock) _plugins.Add(plugin);
        }

        public object FindPluginByType(Type pluginType)
        {
            lock (_lock) return _plugins.FirstOrDefault(pluginType.IsInstanceOfType);
        }

        public void RegisterForEvent(string eventId, EventManagerHandler handler)
        {
            lock (_lock) _handlers[eventId] = _handlers.GetValueOrDefault(eventId) + handler;
        }

        public void RaiseEvent(string eventId, object tag)
        {
            EventManagerHandler handler;
            lock (_lock) handler = _handlers.GetValueOrDefault(eventId);
            handler?.Invoke(this, new EventManagerArgs { Tag = tag });
        }

        public object DynamicValueGet(string name, Type valueType)
        {
            lock (_lock) return _dynamicValues.TryGetValue(name, out var value) && valueType.IsInstanceOfType(value) ? value : null;
        }

        public void DynamicValueSet(string name, object value)
        {
            lock (_lock) _dynamicValues[name] = value;
        }
    }
}
