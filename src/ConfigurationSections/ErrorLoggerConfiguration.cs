/*
 * Configuration section exposing a single boolean Active setting through the base section's
 * property indexer.
 */
using System.Configuration;

namespace CyteTor.VALROVAN.LORRILIA.ConfigurationSections
{
	public class ErrorLoggerConfiguration : ConfigurationSection
	{
		/// <summary>
		/// When absent from config, Active reads false.
		/// </summary>
		[ConfigurationProperty(@"Active", DefaultValue = false, IsRequired = false)]
		public bool Active
		{
			get { return (bool)this[@"Active"]; }
			set { this[@"Active"] = value; }
		}
	}
}
