/*
 * Configuration section read from the application's config file. It has an optional Active flag
 * that defaults to false and an optional FromAdress string with no default.
 */
using System.Configuration;

namespace CyteTor.VALROVAN.LORRILIA.ConfigurationSections
{
	public class MailerConfiguration : ConfigurationSection
	{
		[ConfigurationProperty(@"Active", DefaultValue = false, IsRequired = false)]
		public bool Active
		{
			get { return (bool)this[@"Active"]; }
			set { this[@"Active"] = value; }
		}

		[ConfigurationProperty(@"FromAdress", IsRequired = false)]
		public string FromAdress
		{
			get { return (string)this[@"FromAdress"]; }
			set { this[@"FromAdress"] = value; }
		}
	}
}
