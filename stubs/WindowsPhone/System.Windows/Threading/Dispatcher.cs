// Stand-in for the Windows Phone 8 SDK's System.Windows.Threading: Dispatcher, DispatcherOperation
// and DispatcherSynchronizationContext. There is one UI dispatcher, bound to one
// thread (the first that asks for it, or the one that runs its loop); work handed to it from any
// thread runs on that thread in order.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    /// <summary>
    /// A queued call on the UI thread.
    /// </summary>
    public class DispatcherOperation
    {
        internal DispatcherOperation(Delegate method, object[] args)
        {
            Method = method;
            Args = args;
        }

        internal Delegate Method { get; private set; }
        internal object[] Args { get; private set; }

        private volatile bool _isCompleted;

        /// <summary>
        /// True once the call has run.
        /// </summary>
        public bool IsCompleted
        {
            get { return _isCompleted; }
            internal set { _isCompleted = value; }
        }
    }

    /// <summary>
    /// The queue of work for the UI thread.
    /// </summary>
    public class Dispatcher
    {
        private static readonly object SyncRoot = new object();
        private static Dispatcher _ui;

        private readonly Queue<DispatcherOperation> _queue = new Queue<DispatcherOperation>();
        private readonly AutoResetEvent _wake = new AutoResetEvent(false);
        private Thread _thread;
        private bool _shutdown;
        private int _running;

        private Dispatcher()
        {
            _thread = Thread.CurrentThread;
            SynchronizationContext = new DispatcherSynchronizationContext(this);
        }

        /// <summary>
        /// The UI dispatcher, bound at first use to the thread that asked.
        /// </summary>
        internal static Dispatcher UI
        {
            get
            {
                lock (SyncRoot)
                {
                    return _ui ?? (_ui = new Dispatcher());
                }
            }
        }

        /// <summary>
        /// The context that posts to this dispatcher; the loop installs it on its thread.
        /// </summary>
        public SynchronizationContext SynchronizationContext { get; private set; }

        /// <summary>
        /// True when work is queued and not yet run, or a call is running now.
        /// </summary>
        public bool HasPendingWork
        {
            get
            {
                lock (_queue)
                {
                    return _queue.Count > 0 || _running > 0;
                }
            }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == _thread;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            return Enqueue(a, null);
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            return Enqueue(d, args);
        }

        private DispatcherOperation Enqueue(Delegate d, object[] args)
        {
            var operation = new DispatcherOperation(d, args);
            lock (_queue)
            {
                _queue.Enqueue(operation);
            }
            _wake.Set();
            return operation;
        }

        /// <summary>
        /// Binds the dispatcher to the calling thread (a host or a test that pumps it itself).
        /// </summary>
        public void BindToCurrentThread()
        {
            _thread = Thread.CurrentThread;
        }

        /// <summary>
        /// Runs, on the calling UI thread, all that is queued, including what the work queues in
        /// turn; returns when the queue is empty.
        /// </summary>
        public void DoEvents()
        {
            if (!CheckAccess())
            {
                throw new InvalidOperationException("DoEvents must be called on the dispatcher's thread.");
            }
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
            try
            {
                while (RunOne())
                {
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Binds the dispatcher to the calling thread and runs queued work until Shutdown is called.
        /// </summary>
        public void Run()
        {
            BindToCurrentThread();
            _shutdown = false;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
            try
            {
                while (!_shutdown)
                {
                    if (!RunOne())
                    {
                        _wake.WaitOne(50);
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Ends the loop that Run started (after the call running now).
        /// </summary>
        public void Shutdown()
        {
            _shutdown = true;
            _wake.Set();
        }

        private bool RunOne()
        {
            DispatcherOperation operation;
            lock (_queue)
            {
                if (_queue.Count == 0)
                {
                    return false;
                }
                operation = _queue.Dequeue();
                _running++;
            }
            try
            {
                var action = operation.Method as Action;
                if (action != null)
                {
                    action();
                }
                else
                {
                    operation.Method.DynamicInvoke(operation.Args);
                }
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                Application.ReportOrRethrow(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Application.ReportOrRethrow(e);
            }
            finally
            {
                operation.IsCompleted = true;
                lock (_queue)
                {
                    _running--;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Posts to the UI dispatcher, so that BackgroundWorker, WebClient and await continuations
    /// come back on the UI thread.
    /// </summary>
    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _dispatcher.BeginInvoke(new Action(() => d(state)));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (_dispatcher.CheckAccess())
            {
                d(state);
                return;
            }
            var operation = _dispatcher.BeginInvoke(new Action(() => d(state)));
            while (!operation.IsCompleted)
            {
                Thread.Sleep(1);
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return new DispatcherSynchronizationContext(_dispatcher);
        }
    }
}
