// Stand-in for DeltaDNA.GameEvent: an analytics event name with its parameters (kept only in memory).
using System.Collections.Generic;

namespace DeltaDNA
{
    public class GameEvent
    {
        private readonly Dictionary<string, object> mParams = new Dictionary<string, object>();

        public GameEvent(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public GameEvent AddParam(string key, object value)
        {
            mParams[key] = value;
            return this;
        }
    }
}
