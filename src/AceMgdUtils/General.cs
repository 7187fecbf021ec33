namespace AceMgdUtils
{
	public class General
	{
		/// <summary>The language folder name, such as en-US.</summary>
		public static string GetCurrentLanguage()
		{
			string name = System.Globalization.CultureInfo.CurrentUICulture.Name;
			// An invariant UI culture has an empty name, so en-US stands in for it.
			return string.IsNullOrEmpty(name) ? "en-US" : name;
		}
	}
}
