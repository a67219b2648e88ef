/*
 * Registers four hardware converters with the migration registration, each keyed by the "plugin"
 * category and a plugin name. Each converter copies the incoming property mappings into a new
 * mapping. Three pass every entry through unchanged. The IOI43 converter replaces any entry whose
 * key contains "subtype" with a fixed dummy subtype string and an info note. Every converter
 * breaks into an attached debugger on failure and then rethrows, so callers still see the
 * exception.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;

using ALVEZO.Ellevia.Wrapper;
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;
using SetupMigration;

namespace SetupMigration.Extensions
{
   /// <summary>
   /// The MEF export lets the host find this class through ISetupMigrationExtension without
   /// referencing it directly.
   /// </summary>
   [Export(typeof(ISetupMigrationExtension))]
   public class MIOExtension : ISetupMigrationExtension
   {
      public void SetRegistration(ISetupMigrationRegistration registration)
      {
			registration.SetConverter(new MIO84abConverter(), "plugin", "MIO_84ab");
			registration.SetConverter(new MIOPowerWatchdogConverter(), "plugin", "MIO_POWERGOOD_WATCHDOG_INPUT");
			registration.SetConverter(new MIOTemperatureConverter(), "plugin", "MIO_TEMPERATURE");
			registration.SetConverter(new IOI43Converter(), "plugin", "IOI43a/ab USB Alarm-I/O");
		}

		/// <summary>
		/// Custom property conversion of MIO
		/// </summary>
		internal class MIO84abConverter : ISetupMigrationHardwareConverter
		{
			public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
			{
				MigrationMapping resultMapping = new MigrationMapping();

				try
				{
					// Entries are copied in dictionary enumeration order, and an empty input still
					// returns an empty mapping as a Conversion result.
					foreach (var m in Mapping)
					{
						resultMapping.Add(m);
					}
				}
				catch (Exception e)
				{
					// This pauses only when a debugger is attached, and the bare throw rethrows
					// the exception with its original stack trace.
					if (Debugger.IsAttached) Debugger.Break();
					throw;
				}

				return new ExtConversionResult(resultMapping, ExtConversionWalkthrough.Conversion, "");
			}
		}

		/// <summary>
		/// Custom property conversion of MIO
		/// </summary>
		internal class MIOPowerWatchdogConverter : ISetupMigrationHardwareConverter
		{
			public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
			{
				MigrationMapping resultMapping = new MigrationMapping();

				try
				{
					foreach (var m in Mapping)
					{
						resultMapping.Add(m);
					}
				}
				catch (Exception e)
				{
					if (Debugger.IsAttached) Debugger.Break();
					throw;
				}

				return new ExtConversionResult(resultMapping, ExtConversionWalkthrough.Conversion, "");
			}
		}
		
		/// <summary>
		/// Custom property conversion of MIO
		/// </summary>
		internal class MIOTemperatureConverter : ISetupMigrationHardwareConverter
		{
			public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
			{
				MigrationMapping resultMapping = new MigrationMapping();

				try
				{
					foreach (var m in Mapping)
					{
						resultMapping.Add(m);
					}
				}
				catch (Exception e)
				{
					if (Debugger.IsAttached) Debugger.Break();
					throw;
				}

				return new ExtConversionResult(resultMapping, ExtConversionWalkthrough.Conversion, "");
			}
		}
		
		/// <summary>
		/// Custom property conversion of IOI43
		/// </summary>
		internal class IOI43Converter : ISetupMigrationHardwareConverter
		{
			public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
			{
				MigrationMapping resultMapping = new MigrationMapping();

				try
				{
					foreach (var m in Mapping)
					{
						// The substring match ignores case under the current culture, so keys such
						// as "SubType" or "device_subtype" both match. Every matching key gets the
						// same dummy value.
						if (m.Key.Contains("subtype", StringComparison.CurrentCultureIgnoreCase))
						{
							// The original key is kept, but its value becomes a string variant,
							// and an Info note records why it changed.
							resultMapping.Add(m.Key, MigrationVariant.Create("IOI43a/ab USB Alarm-I/O-DUMMY", ElleviaNodeType.ElleviaString), new MigrationNote() { NoteType = MigrationNote.Type.Info,
								Message = "GeViScope IOI43 not working on G-Core, changed to dummy node." });
						}
						else
						{
							resultMapping.Add(m);
						}
					}
				}
				catch (Exception e)
				{
					if (Debugger.IsAttached) Debugger.Break();
					throw;
				}

				// Unlike the other three converters, this result uses
				// ExtConversionWalkthrough.Dummy rather than Conversion.
				return new ExtConversionResult(resultMapping, ExtConversionWalkthrough.Dummy, "");
			}
		}
	}
}
