using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace SetupMigration.Extensions
{
	/// <summary>
	/// MEF discovers this class through the export, so it needs no explicit registration in the
	/// host.
	/// </summary>
	[Export(typeof(ISetupMigrationExtension))]
	public class SICamIPCExtension : ISetupMigrationExtension
	{
		/// <summary>
		/// The converter is bound to "plugin" nodes whose name matches the wildcard pattern "SI-Cam
		/// Plugin*".
		/// </summary>
		public void SetRegistration(ISetupMigrationRegistration registration)
		{
			//register the converter for hardware nodes
			registration.SetConverter(new SICamIPCExtensionConverter(), "plugin", "SI-Cam Plugin*");
		}

		/// <summary>
		/// Converter-Implementation for the migration for the SI-Cam Plugin
		/// </summary>
		internal class SICamIPCExtensionConverter : ISetupMigrationHardwareConverter
		{
			/// <summary>
			/// ELLEVIA-Parameter-Mapping. It's connecting the SICam Parameter Layout with the
			/// ELLEVIA-Layout.
			/// </summary>
			static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase)
			{
				{"Host","connection.host"},
				{"User","connection.user"},
				{"Password","connection.passEnc"},
			};//gscElleviaParamMap

			/// <summary>
			/// Convert method that is called if a node is recognized to use this converter.
			/// </summary>
			/// <param name="NodeID">NodeID of the node in src</param>
			/// <param name="Mapping">Mapping of all property of this Node</param>
			/// <returns>SetupMigration.Interfaces.ExtConversionResult</returns>
			public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
			{
				//this mapping will allow us to alter a new value set to replace the src mapping
				MigrationMapping lMapping = new MigrationMapping();

				// We might output something if things went wrong
				String lsRet = string.Empty;

				// Any failure stops at the debugger when one is attached and is then rethrown
				// unchanged, so the caller sees the original exception.
				try
				{
					//check all params that are transfered to the destination mapping
					foreach (KeyValuePair<string, MigrationVariant> lItem in Mapping)
					{
						/*
						 * Following items are used without changes
						 */
						if (lItem.Key.ICaseStartsWith("./active") ||
							lItem.Key.ICaseStartsWith("./category") ||
							lItem.Key.ICaseStartsWith("./subcategory") ||
							lItem.Key.ICaseStartsWith("./type"))
						{
							// These keys keep their original key and value.
							lMapping.Add(lItem); //simply adding the mapping, since it is identical
						}
						else if (lItem.Key.ICaseStartsWith("./modulename")) // Name of the plugin
						{
							// Keep the plugin name
							lMapping.Add(lItem);

							// Output to user
							lsRet = string.Format("The SiCamIPC {0} was converted to an HTTPUniversalPlugin!", lItem.Value.AsString());
							// Only the last module name seen sets this message; it is the text
							// returned to the user in the result.
							lsRet += System.Environment.NewLine;
							lsRet += "Check Settings!";
						}
						else if (lItem.Key.ICaseStartsWith("./serialnumber"))
						{
							// Only the value text is replaced; the source value type is reused so
							// the target field keeps its type.
							lMapping.Add(lItem.Key, MigrationVariant.Create("Universal HTTP IPC {inc:n}", lItem.Value.ValueType));
						}
						else if (lItem.Key.ICaseStartsWith("./description"))
						{
							lMapping.Add(lItem.Key, MigrationVariant.Create("#Universal HTTP IPC", lItem.Value.ValueType));
						}
						else if (lItem.Key.ICaseStartsWith("./subtype"))
						{
							lMapping.Add(lItem.Key, MigrationVariant.Create("Universal HTTP IPC", lItem.Value.ValueType));
						}
						else if (lItem.Key.ICaseStartsWith("./inputs") ||
							lItem.Key.ICaseStartsWith("./outputs") ||
							lItem.Key.ICaseStartsWith("./modulechannels"))
						{
							// That's a 1:1 transfer, since these are found in multiple levels, we assign it seperately to the mapping
							lMapping.Add(lItem);
						}
						else if (lItem.Key.ICaseStartsWith("./params"))
						{
							// Reading the KEY, which is the PARAMETERS PATH (aka "modulename/param-key" )
							string lsParam = lItem.Key.Substring(lItem.Key.LastIndexOf('/') + 1);
							// Only the last path segment is looked up, case-insensitively; for
							// example "./Params/cam1/Host" yields "Host" and maps to
							// "connection.host".
							if (gscElleviaParamMap.ContainsKey(lsParam))
							{
								// Now handling the passwords
								if (gscElleviaParamMap[lsParam] == "connection.passEnc")
								{
									// encode the password
									byte[] lPassword = DBIHelperFunctions.EncodePluginPassword(lItem.Value.AsString());

									// Insert to the mapping
									lMapping.Add("./Params/" + gscElleviaParamMap[lsParam], MigrationVariant.Create(lPassword, ElleviaNodeType.ElleviaBytes));
								}
								else
								{
									// storage.stream.SnapshotUri must be configured with IP address
									if (gscElleviaParamMap[lsParam] == "connection.host")
									{
										lMapping.Add("./Params/stream.storage.SnapshotUri",
											MigrationVariant.Create("http://" +lItem.Value.AsString() + "/mjpg/video.mjpg", lItem.Value.ValueType));
									}

									// Mapping Parameter
									lMapping.Add("./Params/" + gscElleviaParamMap[lsParam], lItem.Value);
								}
							}
							else // All parameters that can't be mapped are added as GSC-Param with a MigrationNote
							{
								// Mapping Parameter
								lMapping.Add("./Params/__gsc__" + lsParam,
									lItem.Value,
									new MigrationNote()
									{
										NoteType = MigrationNote.Type.Info
									});
							}
						}
					}
				}
				catch(Exception)
				{
					if (Debugger.IsAttached)
						Debugger.Break();

					// Rethrowing with a bare throw keeps the original stack trace.
					throw;
				}

				//possible return values
				return new ExtConversionResult(lMapping, ExtConversionWalkthrough.Conversion, lsRet);
			}//Convert
		}//eoc
	}//eoc
}//eons
