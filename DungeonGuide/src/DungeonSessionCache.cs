/*
 * Keeps at most three sessions by geometry key, evicting the least recently used. The dictionary
 * holds the sessions, and the linked list orders keys from oldest to newest. Both Find and
 * Remember move a key to the newest end.
 */
using System.Collections.Generic;

namespace DungeonGuide
{
    // Bounded memory lets leaving only for weather avoid another geometry rebuild without keeping every dungeon alive.
    internal sealed class DungeonSessionCache
    {
        private const int Capacity = 3;
        private readonly Dictionary<string, DungeonSession> _sessions = new Dictionary<string, DungeonSession>();
        private readonly LinkedList<string> _recent = new LinkedList<string>();

        public DungeonSession Find(string key)
        {
            if (!_sessions.TryGetValue(key, out DungeonSession session)) return null;
            _recent.Remove(key);
            _recent.AddLast(key);
            return session;
        }

        public void Remember(string key, DungeonSession session)
        {
            _sessions[key] = session;
            _recent.Remove(key);
            _recent.AddLast(key);
            // Example: with A, B and C stored, remembering D raises the count to 4, so A, first in
            // the list, is evicted.
            while (_sessions.Count > Capacity)
            {
                string oldest = _recent.First.Value;
                _recent.RemoveFirst();
                _sessions.Remove(oldest);
            }
        }

        public void Remove(string key)
        {
            _sessions.Remove(key);
            _recent.Remove(key);
        }

        public void Clear()
        {
            _sessions.Clear();
            _recent.Clear();
        }
    }
}
