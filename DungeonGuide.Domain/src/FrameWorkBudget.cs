/*
 * Limits cooperative work per frame by a step count and elapsed milliseconds. BeginFrame resets
 * both, and Pause and Resume leave stretches out of the elapsed time. Slices share the clock,
 * carry a fraction of both caps, and charge each step to their parent too.
 */
using System;
using System.Diagnostics;

namespace DungeonGuide {
  /// <summary>Owns cooperative work admission for one monotonic frame interval.</summary>
  internal sealed class FrameWorkBudget {
    private readonly int _maximumSteps;
    private readonly double _maximumMilliseconds;
    private readonly Func<double> _clock;
    private readonly Func<int> _frame;
    private readonly FrameWorkBudget _parent;
    private double _started,_elapsed;
    private int _steps,_lastFrame=-1;
    private bool _running=true;
    public long TotalSteps { get; private set; }

    public FrameWorkBudget(int maximumSteps,double maximumMilliseconds,Func<double> clock=null,Func<int> frame=null) : this(maximumSteps,maximumMilliseconds,clock,frame,null) {}
    private FrameWorkBudget(int maximumSteps,double maximumMilliseconds,Func<double> clock,Func<int> frame,FrameWorkBudget parent) {
      if (maximumSteps<1) throw new ArgumentOutOfRangeException(nameof(maximumSteps));
      // Rejects zero, negative, NaN and infinite limits.
      if (!(maximumMilliseconds>0d) || double.IsInfinity(maximumMilliseconds)) throw new ArgumentOutOfRangeException(nameof(maximumMilliseconds));
      _frame=frame;_parent=parent;
      _maximumSteps=maximumSteps;_maximumMilliseconds=maximumMilliseconds;
      // The default clock converts Stopwatch ticks to milliseconds.
      _clock=clock ?? (() => Stopwatch.GetTimestamp() * (1000d / Stopwatch.Frequency));
      BeginFrame();
    }

    public FrameWorkBudget CreateSlice(double fraction) {
      if (!(fraction>0d) || fraction>1d) throw new ArgumentOutOfRangeException(nameof(fraction));
      // With 10 steps and fraction 0.25, (int)2.5 gives 2 steps. A slice has no frame source, so
      // each of its BeginFrame calls resets it.
      return new FrameWorkBudget(Math.Max(1,(int)(_maximumSteps*fraction)),_maximumMilliseconds*fraction,_clock,null,this);
    }

    /// <summary>Restores the full interval only when the injected monotonic host changes frame.</summary>
    public void BeginFrame() {
      // With a frame source, repeat calls in the same frame do nothing, so the budget is refilled
      // once per frame.
      if (_frame!=null) { int current=_frame(); if (_lastFrame==current) return; _lastFrame=current; }
      _started=_clock();_elapsed=0d;_steps=0;
    }
    /// <summary>Stops admission while foreground rendering cannot safely relinquish time.</summary>
    public void Pause() {
      if (!_running) return;
      // Banks the time run so far, so elapsed stays fixed until Resume sets a new start.
      _elapsed+=_clock()-_started;_running=false; }
    /// <summary>Continues admission after foreground work yields back to the host.</summary>
    public void Resume() { if (!_running) { _started=_clock();_running=true; } }

    public bool TryStartWork() {
      double elapsed=_elapsed+(_running ? _clock()-_started : 0d);
      if (_steps>=_maximumSteps || elapsed>=_maximumMilliseconds) return false;
      // The parent is asked only after this budget's own caps pass. If it refuses, neither counter
      // moves. TotalSteps is never reset.
      if (_parent!=null && !_parent.TryStartWork()) return false;
      _steps++;TotalSteps++;return true;
    }
  }
}
