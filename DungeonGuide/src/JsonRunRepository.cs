/*
 * Loads and saves run data as JSON with Unity's JsonUtility. A missing file gives a fresh SavedRun
 * seeded with the given start point, and a loaded file is passed through the migration before it
 * is returned.
 */
using System;
using System.IO;

namespace DungeonGuide
{
    internal interface IRunRepository
    {
        SavedRun Load(string world, string dungeon, Point start);
        void Save(SavedRun data);
    }

    // One JSON file per world and dungeon; saves replace the previous file atomically.
    internal sealed class JsonRunRepository : IRunRepository
    {
        readonly string _directory;
        readonly SaveMigration _migration;
        public JsonRunRepository(string directory, SaveMigration migration)
        {
            _directory = directory;
            _migration = migration;
            Directory.CreateDirectory(directory);
        }
        string PathFor(string world, string dungeon) { return Path.Combine(_directory, world + "_" + dungeon + ".json"); }
        public SavedRun Load(string world, string dungeon, Point start)
        {
            string path = PathFor(world, dungeon);
            if (!File.Exists(path)) return new SavedRun { world = world, dungeon = dungeon, start = start };
            var data = UnityEngine.JsonUtility.FromJson<SavedRun>(File.ReadAllText(path));
            // The stored world and dungeon must equal the requested ones, so a file under this
            // name that holds another area throws rather than loading.
            if (data == null || data.world != world || data.dungeon != dungeon)
                throw new InvalidDataException("The saved area identity does not match the active dungeon.");
            return _migration.Upgrade(data);
        }
        public void Save(SavedRun data)
        {
            // The temporary name is fixed, so a leftover ".tmp" from an interrupted save is
            // overwritten by the next one.
            string path = PathFor(data.world, data.dungeon), temp = path + ".tmp";
            File.WriteAllText(temp, UnityEngine.JsonUtility.ToJson(data, true));
            if (File.Exists(path)) File.Replace(temp, path, path + ".bak"); else File.Move(temp, path);
        }
    }
}
