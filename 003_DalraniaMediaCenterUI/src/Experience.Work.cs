/*
 * Holds the item types behind Experience's idle queue and its bounded thread-pool queue.
 * ExecuteOnIdleItem pairs a delegate with its priority for the idle list. QueuedWork keeps one
 * static list sorted by ascending priority number and hands items to the thread pool, and each
 * finished item starts the next one.
 */
namespace Dalrania.MediaCenter.UI
{
  using System;
  using System.Collections.Generic;
  using System.Threading;
  using Microsoft.MediaCenter.UI;

  partial class Experience
  {
    private class ExecuteOnIdleItem
    {
      public readonly EmptyDelegate Method;
      public readonly Priority Priority;

      public ExecuteOnIdleItem(EmptyDelegate method, Priority priority)
      {
        Method = method;
        this.Priority = priority;
      }
    }

    private class QueuedWork
    {
      private static readonly List<QueuedWork> Queue = new List<QueuedWork>();
      private static Int32 Working = 0;
      /// <summary>
      /// Each Dequeue reserves a slot by incrementing Working and gives it back if the new count
      /// reaches MaxConcurrency. With 4, the fourth concurrent reservation backs out, so at most
      /// three items run together.
      /// </summary>
      private static Int32 MaxConcurrency = 4;

      public readonly EmptyDelegate Method;
      public readonly Int32 Priority;

      public QueuedWork(EmptyDelegate method, Int32 priority)
      {
        Method = method;
        this.Priority = priority;

        // Queue the work.
        lock (Queue)
        {
          Boolean inserted = false;
          // Scanning from the end places the item after the last one with an equal or smaller
          // priority, so equal priorities stay first-in first-out. For queued priorities 1, 3, 3,
          // a new 3 goes last, a new 2 goes second and a new 0 goes first.
          for (Int32 i = Queue.Count - 1; i >= 0; --i)
          {
            if (Queue[i].Priority <= this.Priority)
            {
              Queue.Insert(i + 1, this);
              inserted = true;
              break;
            }
          }

          if (!inserted)
          {
            Queue.Insert(0, this);
          }
        }
        // Dequeue for execution.
        Dequeue();
      }

      private static void Dequeue()
      {
        if (Interlocked.Increment(ref Working) < MaxConcurrency)
        {
          QueuedWork item = null;
          lock (Queue)
          {
            if (Queue.Count > 0)
            {
              item = Queue[0];
              Queue.RemoveAt(0);
            }
          }
          if (item != null)
          {
            ThreadPool.QueueUserWorkItem((args) =>
            {
              try
              {
                item.Method();
              }
              catch (Exception x)
              {
                VirtualModelItem.Debug(typeof(Experience), "** ERROR ON WORK QUEUE **", x);
              }
              finally
              {
                // The slot is released before Dequeue is called, so the finished item's slot
                // passes to the next queued item. An exception from the work is logged and does
                // not break this chain.
                Interlocked.Decrement(ref Working);
                Dequeue();
              }
            });
          }
          else
          {
            Interlocked.Decrement(ref Working);
          }
        }
        else
        {
          Interlocked.Decrement(ref Working);
        }
      }
    }
  }
}
