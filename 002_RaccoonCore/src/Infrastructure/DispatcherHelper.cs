/*
 * Gives lazy access to the UI dispatcher, runs actions on the UI thread, and polls a field until
 * it is set.
 */
using System.Windows;
using System.Windows.Threading;
using System;
using System.Threading;

namespace RaccoonCore.Infrastructure
{
  public static class DispatcherHelper
  {
    static Dispatcher _dispatcher;
    public static Dispatcher UIDispatcher
    {
      get
      {
        if(_dispatcher == null)
        {
          _dispatcher = Deployment.Current.Dispatcher;
        }
        return _dispatcher;
      }
    }
    public static void SafeDispatch(Action action)
    {
      // Runs the action inline when already on the UI thread; otherwise it is queued and the
      // caller does not wait.
      if(UIDispatcher.CheckAccess())
      {
        action();
      }
      else
      {
        UIDispatcher.BeginInvoke(action);
      }
    }

    
    public static int AwaitCheckPeriodMilliseconds = 30;
    /// <summary>
    /// Loops without end, sleeping AwaitCheckPeriodMilliseconds between reads of value, until it
    /// differs from default(T).
    /// </summary>
    public static T AwaitNonDefault<T>(ref T value)
    {
      for(; ; )
      {
        T v = value;
        if(!Equals(v, default(T)))
        {
          return v;
        }
        Thread.Sleep(AwaitCheckPeriodMilliseconds);
      }
    }
  }
}
