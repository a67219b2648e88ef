/*
 * Registers three converters for the auto-backup destinations, schedules and sources paths, and
 * the MEF export lets a composition host find the extension and call SetRegistration. Each
 * converter walks the incoming key-to-variant mapping and adds its entries to a new result
 * mapping, which it wraps in a conversion result. Only the sources converter changes data: it
 * masks the archive-level bits on keys containing "/Ring" and attaches a note. On any exception,
 * each converter breaks into an attached debugger and rethrows, so the failure still reaches the
 * caller.
 */
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System;

namespace SetupMigration.Extensions
{
	[Export(typeof(ISetupMigrationExtension))]
	public class AutoBackupExtension : ISetupMigrationExtension
	{
		public void SetRegistration(ISetupMigrationRegistration registration)
		{
			registration.SetConverter(new AutoBackupDestinationsConverter(), "/AutoBackup/Destinations");
			registration.SetConverter(new AutoBackupSchedulesConverter(), "/AutoBackup/Schedules");
			registration.SetConverter(new AutoBackupSourcesConverter(), "/AutoBackup/Sources");
		}

		internal class AutoBackupDestinationsConverter : ISetupMigrationSystemConverter
		{
			/// <summary>
			/// NodeID is not read, and every entry passes through unchanged, so an empty mapping
			/// yields an empty result.
			/// </summary>
			public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
			{
				MigrationMapping resultMapping = new MigrationMapping();

				try
				{
					foreach (var mappingNode in Mapping)
					{
						resultMapping.Add(mappingNode);
					}
				}
				catch (Exception)
				{
					// The break happens only with a debugger attached, and the bare throw keeps
					// the original stack trace.
					if (Debugger.IsAttached)
						Debugger.Break();

					throw;
				}

				return new ExtConversionResult(resultMapping);
			}

		}

		/// <summary>
		/// This is the same pass-through as the destinations converter, with no keys treated
		/// specially.
		/// </summary>
		internal class AutoBackupSchedulesConverter : ISetupMigrationSystemConverter
		{
			public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
			{
				MigrationMapping resultMapping = new MigrationMapping();

				try
				{
					foreach (var mappingNode in Mapping)
					{
						resultMapping.Add(mappingNode);
					}
				}
				catch (Exception)
				{
					if (Debugger.IsAttached)
						Debugger.Break();

					throw;
				}

				return new ExtConversionResult(resultMapping);
			}
		}

		internal class AutoBackupSourcesConverter : ISetupMigrationSystemConverter
		{
			/// <summary>
			/// Archive level bitmask
			/// </summary>
			[Flags]
			private enum ArchiveLevel
			{
				/// <summary>
				/// Each level is a single bit, so levels combine with OR, and Level4 and Level5 are
				/// the bits cleared below.
				/// </summary>
				Level1 = 0x0001,
				Level2 = 0x0002,
				Level3 = 0x0004,
				Level4 = 0x0008,
				Level5 = 0x0010
			}

			public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
			{
				MigrationMapping resultMapping = new MigrationMapping();

				try
				{
					foreach (KeyValuePair<string, MigrationVariant> mappingNode in Mapping)
					{
						// Contains matches "/Ring" anywhere in the key, not only as its last
						// segment.
						if (mappingNode.Key.Contains("/Ring"))
						{
							// Clears bits 0x08 and 0x10 and keeps the rest, so a ring value of
							// 0x1F (levels 1-5) becomes 0x07, and 0x18 becomes 0. The node is
							// re-created as an ElleviaInt32, and the note is added even when neither bit
							// was set.
							resultMapping.Add(mappingNode.Key,
								MigrationVariant.Create((mappingNode.Value.Value.Int32Value & ~(int)ArchiveLevel.Level4 & ~(int)ArchiveLevel.Level5), ElleviaNodeType.ElleviaInt32),
								new MigrationNote()
								{
									NoteType = MigrationNote.Type.Useless,
									Message = "Archive level 4 and 5 not supported in GCore."
								});
						}
						else
						{
							// Keys without "/Ring" keep their original value and type.
							resultMapping.Add(mappingNode);
						}
					}
				}
				catch (Exception)
				{
					if (Debugger.IsAttached)
						Debugger.Break();

					throw;
				}

				return new ExtConversionResult(resultMapping);
			}
		}
	}
}
