using System;

namespace RaccoonCore.Infrastructure
{
	/// <summary>
	/// The one setting that points the outside addresses the code names (catalogues, Google, Live)
	/// at another server: the RACCOON_SERVICES_URL environment variable, e.g.
	/// "http://127.0.0.1:8090". When it is set, an address keeps its path, query and fragment and
	/// takes the setting's scheme, host and port; when it is unset, every address stays as written.
	/// </summary>
	public static class OutsideAddress
	{
		public const string ServicesUrlVariable = "RACCOON_SERVICES_URL";

		public static string Map(string address)
		{
			string services = Environment.GetEnvironmentVariable(ServicesUrlVariable);
			Uri servicesUri;
			if (String.IsNullOrEmpty(services) || String.IsNullOrEmpty(address) ||
				!Uri.TryCreate(services, UriKind.Absolute, out servicesUri))
			{
				return address;
			}

			int authorityStart = address.IndexOf("://", StringComparison.Ordinal);
			if (authorityStart < 0)
			{
				return address;
			}

			// The rest starts at the first '/', '?' or '#' after the host and port.
			int restStart = address.IndexOfAny(new[] { '/', '?', '#' }, authorityStart + 3);
			string rest = restStart < 0 ? String.Empty : address.Substring(restStart);
			return servicesUri.GetLeftPart(UriPartial.Authority) + rest;
		}

		public static Uri Map(Uri address)
		{
			if (address == null || !address.IsAbsoluteUri)
			{
				return address;
			}
			return new Uri(Map(address.OriginalString), UriKind.Absolute);
		}
	}
}
