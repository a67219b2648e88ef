/*
 * Registers a hardware converter and rewrites one node's key-value mapping into a new migration
 * mapping. Each key is sorted by case-insensitive prefix. General node keys and channel structure
 * are copied, descriptive keys get fixed placeholder text, and parameter keys are renamed through
 * a static table or moved under a "__gsc__" prefix with an info note. A module name key also
 * builds a warning message, which is returned with the mapping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Extensions;
using SetupMigration.Interfaces;

namespace SetupMigration.Extensions
{
	/// <summary>
	/// This extension represents all Siqura devices
	/// </summary>
	[Export(typeof(ISetupMigrationExtension))]
	public class SiquraIPCExtension : ISetupMigrationExtension
	{
		/// <summary>
		/// Set's the Siqura registration.
		/// </summary>
		/// <param name="registration">Migration registration</param>
		public void SetRegistration(ISetupMigrationRegistration registration)
		{

			// One converter instance is registered and reused, so it keeps no per-call state apart
			// from the static parameter table.
			registration.SetConverter(new SiquraIPCExtensionConverter(), "plugin", "Siqura IPC *");

		}

		/// <summary>
		/// Siqura converter
		/// </summary>
		internal class SiquraIPCExtensionConverter : ISetupMigrationHardwareConverter
		{
			/// <summary>
			/// Map of gsc parameters which can be converted to ellevia parameters easily:
			/// Map(gsc: string, ellevia: string)
			/// </summary>
			static private Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase)
			{
				{"connection.host", "connection.host"},
				{"connection.httpsport", "connection.httpsport"},
				{"connection.pass", "connection.passEnc"},
				{"connection.port", "connection.port"},
				{"connection.rtspport", "connection.rtspport"},
				{"connection.user", "connection.user"}
			};


			/// <summary>
			/// Master converter method
			/// </summary>
			/// <param name="NodeID">Node id</param>
			/// <param name="Mapping">Migration mapping</param>
			/// <returns>Converted migration mapping into ellevia structure</returns>
			public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
			{

                MigrationMapping mig = new MigrationMapping();
                // Stays empty unless a "./modulename" key is present; if several are present, the
                // last one wins.
                string wtmessage = string.Empty;

				try
				{
					foreach (var kvp in Mapping)
					{
						// Keys that match none of the prefixes below are dropped from the result.
						// "./subcategory" and "./subtype" do not start with "./category" or
						// "./type", so the order of these checks does not change the outcome.
						if (kvp.Key.ICaseStartsWith("./active") ||
							kvp.Key.ICaseStartsWith("./category") ||
							kvp.Key.ICaseStartsWith("./subcategory") ||
							kvp.Key.ICaseStartsWith("./type"))
						{
							mig.Add(kvp);
						}
						else if (kvp.Key.ICaseStartsWith("./modulename"))
						{
							mig.Add(kvp);

                            wtmessage = string.Format("The Siqura-Plugin {0} could not be converted!", kvp.Value.AsString());
                            wtmessage += Environment.NewLine;
                            wtmessage += "This media channel will not show pictures at all";
						}
						else if (kvp.Key.ICaseStartsWith("./serialnumber"))
						{

							// Only the content is replaced; the source value type is kept.
							mig.Add(kvp.Key, MigrationVariant.Create(@"Siqura Plugin not available at G-Core. {inc:n}", kvp.Value.ValueType));
						}
						else if (kvp.Key.ICaseStartsWith("./description"))
						{
							mig.Add(kvp.Key, MigrationVariant.Create(@"Siqura Plugin not available at G-Core.", kvp.Value.ValueType));
						}
						else if (kvp.Key.ICaseStartsWith("./subtype"))
						{
							mig.Add(kvp.Key, MigrationVariant.Create(@"Siqura Plugin not available at G-Core.", kvp.Value.ValueType));
						}
						else if (kvp.Key.ICaseStartsWith("./inputs") ||
							kvp.Key.ICaseStartsWith("./outputs") ||
							kvp.Key.ICaseStartsWith("./modulechannels"))
						{

							mig.Add(kvp);

						}
						else if (kvp.Key.ICaseStartsWith("./params"))
						{
							// Write known parameters into ellevia parameters
							string paramKey = kvp.Key.Substring(kvp.Key.LastIndexOf('/') + 1);

							// paramKey is the last path segment, so "./Params/Connection.Pass"
							// gives "Connection.Pass", which the case-insensitive table maps to
							// "connection.passEnc".
							if (gscElleviaParamMap.ContainsKey(paramKey))
							{
								if (gscElleviaParamMap[paramKey] == "connection.passEnc")
								{
									// The password is not copied as text; it is encoded into bytes
									// and stored with a byte node type.
									byte[] password = ALVEZO.Ellevia.Wrapper.DBI.DBIHelperFunctions.EncodePluginPassword(kvp.Value.AsString());
									mig.Add("./Params/" + gscElleviaParamMap[paramKey], MigrationVariant.Create(password, ElleviaNodeType.ElleviaBytes));
								}
								else
								{
									// Any other mapped parameter keeps its value unchanged under
									// the renamed key.
									mig.Add("./Params/" + gscElleviaParamMap[paramKey], kvp.Value);
								}
							}
							else
							{
								// Unknown parameter into gsc parameter range
								mig.Add("./Params/__gsc__" + paramKey, kvp.Value,
									new MigrationNote() { NoteType = MigrationNote.Type.Info });
							}
						}
					}
				}
				catch (Exception)
				{
					// Pauses only when a debugger is attached, then rethrows with the stack kept,
					// so no partial mapping is returned.
					if (System.Diagnostics.Debugger.IsAttached)
						System.Diagnostics.Debugger.Break();

					throw;
				}

                // The walkthrough is always Dummy; wtmessage is the only conversion warning passed
                // back.
                return new ExtConversionResult(mig, ExtConversionWalkthrough.Dummy, wtmessage);
			}
		}
	}
}
