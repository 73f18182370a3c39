using Caliburn.Micro;
using Microsoft.Phone.Controls;

namespace RaccoonCore.Infrastructure
{
	/// <summary>
	/// Dependency container built on Caliburn.Micro's SimpleContainer.
	/// </summary>
	public class PhoneContainer : SimpleContainer
	{
		private readonly PhoneApplicationFrame _rootFrame;

		public PhoneContainer(PhoneApplicationFrame rootFrame)
		{
			_rootFrame = rootFrame;
		}

		/// <summary>
		/// Registers the container itself and the phone services as singletons: navigation over
		/// the root frame, the window manager and the event aggregator.
		/// </summary>
		public void RegisterPhoneServices(bool treatViewAsLoaded = false)
		{
			RegisterInstance(typeof(SimpleContainer), null, this);
			RegisterInstance(typeof(PhoneContainer), null, this);
			RegisterInstance(typeof(INavigationService), null, new FrameAdapter(_rootFrame, treatViewAsLoaded));
			RegisterSingleton(typeof(IWindowManager), null, typeof(WindowManager));
			RegisterSingleton(typeof(IEventAggregator), null, typeof(EventAggregator));
		}
	}
}
