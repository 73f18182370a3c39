/*
 * This is a coroutine step that resolves a T from IoC, applies the Init callback, and shows the
 * result as a dialog. It completes immediately for screens without IDeactivate; otherwise it
 * completes once the screen is closed.
 */
using System;
using Caliburn.Micro;
using Caliburn.Micro.Extensions;

namespace RaccoonReader
{
	public class ShowDialog<T> : IResult
	{
        public IWindowManager WindowManager { get; set; }

		public ShowDialog<T> Init(Action<T> initialization)
		{
			_initialization = initialization;
			return this;
		}

		public void Execute(CoroutineExecutionContext context)
		{
			var screen = IoC.Get<T>();
			_initialization(screen);
			Dialog = screen;
			WindowManager.ShowDialog(screen);

			var deactivatable = screen as IDeactivate;
			if (deactivatable == null)
			{
				Completed(this, new ResultCompletionEventArgs());
			}
			else
			{
				// A deactivation that does not close the dialog leaves the coroutine waiting.
				deactivatable.Deactivated += async (o, e) =>
				    {
				        if (e.WasClosed)
                       {
                            Completed(this, new ResultCompletionEventArgs());
				        }
				    };
			}
		}

		/// <summary>
		/// The callback defaults to a no-op, so calling Init is optional.
		/// </summary>
		private Action<T> _initialization = x => { };
		public T Dialog { get; private set; }
		public event EventHandler<ResultCompletionEventArgs> Completed = delegate { };
	}
}
