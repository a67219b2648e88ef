using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;

using SetupMigration.Interfaces;

namespace SetupMigration.Extensions {

	[Export(typeof(ISetupMigrationExtension))]
	public class DatabaseExtension : ISetupMigrationExtension {

		internal class DatabaseConverter : ISetupMigrationSystemConverter {
			public override ExtConversionResult Convert(Guid NodeID, Dictionary<String, MigrationVariant> Mapping) {
				MigrationMapping		RevisedMap		= new MigrationMapping();

				try {
					foreach (KeyValuePair<String, MigrationVariant> kv in Mapping) {
						if (kv.Key.ICaseEndsWith("3") || kv.Key.ICaseEndsWith("4")) {
							RevisedMap.Add(
								kv,
								new MigrationNote {
									NoteType	= MigrationNote.Type.Useless,
									Message		= "Achive level removed in G-Core."
								}
							);
						} else {
							RevisedMap.Add(kv);
						}
					}
				} catch (Exception) {
#if DEBUG
					if (System.Diagnostics.Debugger.IsAttached) {
						System.Diagnostics.Debugger.Break();
					}
#endif
					throw;
				}

				return new ExtConversionResult(RevisedMap);
			}
		}

		public void SetRegistration(ISetupMigrationRegistration registration) {
			registration.SetConverter(
				new DatabaseExtension.DatabaseConverter(),
				"RingBuffers"
			);
		}
	}
}
