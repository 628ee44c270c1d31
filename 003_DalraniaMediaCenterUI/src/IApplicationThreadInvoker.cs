namespace Dalrania.MediaCenter.UI
{
  using System;

  /// <summary>
  /// Order of idle work: Preempt goes before everything queued, then High, Normal and Low.
  /// </summary>
  public enum Priority
  {
    Preempt = 0,
    High = 1,
    Normal = 2,
    Low = 3
  }

  /// <summary>
  /// Runs work on the application thread, when it is idle, or on worker threads.
  /// </summary>
  public interface IApplicationThreadInvoker
  {
    void ExecuteOnApplicationThreadASAP(EmptyDelegate method);
    void ExecuteOnApplicationThread(EmptyDelegate method, TimeSpan delay);
    void ExecuteOnApplicationThread(EmptyDelegate method);
    void ExecuteOnIdle(EmptyDelegate method);
    void ExecuteOnIdle(EmptyDelegate method, Priority priority);
    void ExecuteOnWorkerThread(EmptyDelegate method);
    void QueueWork(EmptyDelegate method, Int32 priority);
  }
}
