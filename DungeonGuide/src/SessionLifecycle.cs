/*
 * Opens and saves the persisted run that backs a dungeon session. Open loads the run through the
 * repository, falls back to an empty run marked read-only when loading throws, then fills the
 * exploration state and the chest registry from it. Save copies the exploration state back into
 * the run before writing, and refuses read-only sessions.
 */
using System;
using BepInEx.Logging;

namespace DungeonGuide;

internal sealed class SessionLifecycle
{
    private readonly GuideText _text;
    private readonly IRunRepository _repository;
    private readonly ManualLogSource _log;
    private readonly UserNotice _notice;

    public SessionLifecycle(IRunRepository repository, ManualLogSource log, UserNotice notice, GuideText text)
    {
        _text = text; _repository = repository; _log = log; _notice = notice;
    }

    public DungeonSession Open(DungeonArea area, string world, Point start)
    {
        var session = new DungeonSession { Area = area };
        try { session.Data = _repository.Load(world, area.Id, start); }
        catch (Exception error)
        {
            session.ReadOnly = true;
            session.Data = new SavedRun { world = world, dungeon = area.Id, start = start };
            _log.LogError("Cannot load run; persistence disabled for this run: " + error);
            _notice.Show(_text.SaveReadFailed);
        }
        session.Exploration.Load(session.Data.visited);
        session.Chests = new ChestRegistry(session.Data.chests, () => _text.SelectedLanguage);
        return session;
    }

    /// <summary>
    /// Returns false when nothing was stored: the session is null, it is read-only, or the
    /// repository threw. Callers such as SaveNotice show their message only on true.
    /// </summary>
    public bool Save(DungeonSession session)
    {
        if (session == null || session.ReadOnly) return false;
        session.Data.visited = session.Exploration.Export();
        try { _repository.Save(session.Data); return true; }
        catch (Exception error) { _log.LogError("Cannot save guide run: " + error); _notice.Show(_text.SaveWriteFailed); return false; }
    }
}
