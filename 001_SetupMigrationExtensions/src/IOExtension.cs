/*
 * Registers, through a MEF export, two converters keyed by the paths "/IO/Inputs" and
 * "/IO/Outputs". Each converter copies every entry of the incoming mapping unchanged into a new
 * MigrationMapping and returns it wrapped in an ExtConversionResult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SetupMigration.Extensions
{
	using Interfaces;

	[Export(typeof(ISetupMigrationExtension))]
	public class IOExtension : ISetupMigrationExtension
	{
		internal class InputsConverter : ISetupMigrationSystemConverter
		{
			public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
			{
				MigrationMapping lResult = new MigrationMapping();

				try
				{

					// copy all
					foreach (KeyValuePair<string, MigrationVariant> entry in Mapping)
						lResult.Add(entry);
				}
				catch (Exception)
				{
					// On a failed copy, an attached debugger breaks here first; without one, the
					// exception simply propagates.
					if (System.Diagnostics.Debugger.IsAttached)
						System.Diagnostics.Debugger.Break();

					// A bare throw keeps the original stack trace.
					throw;
				}
				return new ExtConversionResult(lResult);
			}
		}

		internal class OutputsConverter : ISetupMigrationSystemConverter
		{
			public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
			{
				MigrationMapping lResult = new MigrationMapping();

				try
				{
					// copy all 
					foreach (KeyValuePair<string, MigrationVariant> entry in Mapping)
						lResult.Add(entry);
				}
				catch (Exception)
				{

					if (System.Diagnostics.Debugger.IsAttached)
						System.Diagnostics.Debugger.Break();

					throw;
				}

				return new ExtConversionResult(lResult);
				
			}
		}

		public void SetRegistration(ISetupMigrationRegistration registration)
		{
			// Each path gets its own converter instance, although both converters behave
			// identically.
			registration.SetConverter(new InputsConverter(), "/IO/Inputs");
			registration.SetConverter(new OutputsConverter(), "/IO/Outputs");
			
		}

	}
}
