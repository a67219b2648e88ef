/*
 * Registers a converter for nodes matched by "plugin" and "CNB IP camera*", and the converter
 * rewrites a node's key/value mapping into a new mapping. Logical-tree entries, inputs, outputs
 * and module channels are copied unchanged. Serial number, description and subtype get fixed
 * values, and parameters are renamed through a lookup table, with the password encoded to bytes.
 */
using SetupMigration.Interfaces;
using System.ComponentModel.Composition;
using System.Diagnostics;
using SetupMigration.Extensions;
using System.Collections.Generic;
using System;
using ALVEZO.Ellevia.Wrapper.DBI;

namespace SetupMigration.Extensions
{
	/// <summary>
	/// MEF export, so composition can discover this class as an ISetupMigrationExtension.
	/// </summary>
	[Export(typeof(ISetupMigrationExtension))]
	public class ECOLineIPCExtension : ISetupMigrationExtension
	{
		public void SetRegistration(ISetupMigrationRegistration registration)
		{
			registration.SetConverter(new ECOLineIPCExtensionConverter(),
				"plugin", "CNB IP camera*");
		}

		internal class ECOLineIPCExtensionConverter : ISetupMigrationHardwareConverter
		{
			/// <summary>
			/// Keyed by the last path segment of a source parameter key, case-insensitively, so
			/// "Connection.Host" also matches. Only "connection.pass" gets a new name, and that
			/// target name is what triggers encoding below.
			/// </summary>
			static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase)
			{
				{ "connection.host",		"connection.host" },
				{ "connection.httpsport",	"connection.httpsport" },
				{ "connection.user",		"connection.user" },
				{ "connection.pass",		"connection.passEnc" },
				{ "connection.port",		"connection.port" },
				{ "connection.rtspport",	"connection.rtspport" },
				{ "connection.rtspportsub", "connection.rtspportsub" }
			};

			/// <summary>
			/// Walks each entry once; an entry matching none of the prefixes is left out of the
			/// result. Matching is by prefix, so "./typeX" is treated like "./type".
			/// </summary>
			public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
			{
				MigrationMapping migMapping = new MigrationMapping();
				try
				{
					// Copy the logical tree information
					foreach (KeyValuePair<string, MigrationVariant> pair in Mapping)
					{
						if (pair.Key.ICaseStartsWith("./active") ||
							pair.Key.ICaseStartsWith("./category") ||
							pair.Key.ICaseStartsWith("./modulename") ||
							pair.Key.ICaseStartsWith("./subcategory") ||
							pair.Key.ICaseStartsWith("./type"))
						{
							migMapping.Add(pair);
						}
						// Set the serial number to something unique
						else if (pair.Key.ICaseStartsWith("./serialnumber"))
						{
							// The fixed value keeps the source entry's value type.
							migMapping.Add(pair.Key, MigrationVariant.Create("EcoLine IPC {inc:n}", pair.Value.ValueType));
						}
						// Set the camera description
						else if (pair.Key.ICaseStartsWith("./description"))
						{
							migMapping.Add(pair.Key, MigrationVariant.Create("#G-Cam/EcoLine IPC", pair.Value.ValueType));
						}
						// Camera sub type
						else if (pair.Key.ICaseStartsWith("./subtype"))
						{
							migMapping.Add(pair.Key, MigrationVariant.Create("EcoLine IPC", pair.Value.ValueType));
						}
						// If there are n0/n1 inputs etc, keep them
						else if (pair.Key.ICaseStartsWith("./inputs") ||
							pair.Key.ICaseStartsWith("./outputs") ||
							pair.Key.ICaseStartsWith("./modulechannels"))
						{
							migMapping.Add(pair);
						}
						// Migrating the n0/n1 parameters
						else if (pair.Key.ICaseStartsWith("./params"))
						{
							// "./Params/connection.host" gives "connection.host"; the output key
							// is rebuilt under "./Params/".
							string key = pair.Key.Substring(pair.Key.LastIndexOf('/') + 1);
							if (gscElleviaParamMap.ContainsKey(key))
							{
								if (gscElleviaParamMap[key] == "connection.passEnc")
								{
									// The password is read as a string and stored as encoded
									// bytes.
									byte[] encodedPassword = DBIHelperFunctions.EncodePluginPassword(pair.Value.AsString());
									migMapping.Add("./Params/" + gscElleviaParamMap[key], MigrationVariant.Create(encodedPassword, ElleviaNodeType.ElleviaBytes));
								}
								else
								{
									migMapping.Add("./Params/" + gscElleviaParamMap[key], pair.Value);
								}
							}
							else
							{
								// Unknown parameters are kept under a "__gsc__" prefix with an
								// info note rather than dropped.
								migMapping.Add(
									"./Params/__gsc__" + key,
									pair.Value,
									new MigrationNote()
									{
										NoteType = MigrationNote.Type.Info // this should never happen!
									}
									);
							}
						}
					}
				}
				catch (Exception)
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					// A bare throw keeps the original stack trace.
					throw;
				}
				return new ExtConversionResult(migMapping, ExtConversionWalkthrough.Conversion, "");
			}
		}
	}
}
