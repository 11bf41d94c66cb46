using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BelraVex.BlameNotifier
{
    /// <summary>
    /// Runs the queued tasks on the thread pool, at most the given number at once, in the order
    /// they were queued.
    /// </summary>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        private readonly LinkedList<Task> _tasks = new LinkedList<Task>();
        private readonly int _maxDegreeOfParallelism;
        private int _runningWorkers;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
            }
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public override int MaximumConcurrencyLevel => _maxDegreeOfParallelism;

        protected override void QueueTask(Task task)
        {
            lock (_tasks)
            {
                _tasks.AddLast(task);
                if (_runningWorkers >= _maxDegreeOfParallelism)
                {
                    return;
                }
                _runningWorkers++;
            }

            ThreadPool.UnsafeQueueUserWorkItem(_ => RunQueuedTasks(), null);
        }

        private void RunQueuedTasks()
        {
            while (true)
            {
                Task task;
                lock (_tasks)
                {
                    if (_tasks.Count == 0)
                    {
                        _runningWorkers--;
                        return;
                    }
                    task = _tasks.First.Value;
                    _tasks.RemoveFirst();
                }

                TryExecuteTask(task);
            }
        }

        /// <summary>
        /// Tasks are never run inline, so the limit also holds for a thread that waits on them.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => false;

        protected override bool TryDequeue(Task task)
        {
            lock (_tasks)
            {
                return _tasks.Remove(task);
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks)
            {
                return _tasks.ToArray();
            }
        }
    }
}
