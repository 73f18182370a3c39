using Caliburn.Micro;

namespace RaccoonCore.Infrastructure
{
	/// <summary>
	/// Dependency container built on Caliburn.Micro's SimpleContainer.
	/// </summary>
	public class PhoneContainerA : SimpleContainer
	{
		private readonly PhoneBootstrapper _bootstrapper;

		public PhoneContainerA(PhoneBootstrapper bootstrapper)
		{
		}
	}
}
