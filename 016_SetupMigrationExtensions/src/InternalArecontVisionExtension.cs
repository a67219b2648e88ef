/*
 * Converts the stored settings of one camera node into new plugin settings, through a converter
 * that a MEF export registers for the strings "ipcamera" and "iptar_*". Convert first scans the
 * keys for module channel numbers and creates one MigrationMapping per distinct number. It then
 * walks the mapping again and routes each key: shared keys are copied into every mapping through
 * AddToResult, while module channel keys go only to their own module's mapping. Renamed keys,
 * fixed replacement values and a warning text for the user are built along the way and returned
 * together in an ExtConversionResult.
 */
using ALVEZO.Ellevia.Wrapper.DBI;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace SetupMigration.Extensions
{
	internal static class ICaseStringExtensions
	{
		/// <summary>
		/// Prefix test that uses the current culture and ignores case; every key test in Convert
		/// goes through it, so "./Name" and "./name" match alike.
		/// </summary>
		internal static bool ICaseStartsWith(this string str, string cmp)
		{
			return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
		}
	}
	[Export(typeof(Interfaces.ISetupMigrationExtension))]
	public class InternalArecontVisionExtension : Interfaces.ISetupMigrationExtension
	{
		public void SetRegistration(Interfaces.ISetupMigrationRegistration registration)
		{
			registration.SetConverter(new InternalArecontVisionExtensionConverter(), "ipcamera", "iptar_*");
		}

		internal class InternalArecontVisionExtensionConverter : Interfaces.ISetupMigrationHardwareConverter
		{
			/// <summary>
			/// Maps old module channel parameter names to new ones, with keys looked up
			/// case-insensitively; Convert keeps names not found here under a "__gsc__" prefix.
			/// </summary>
			private static Dictionary<string, string> gscElleviaParamMap;

			static InternalArecontVisionExtensionConverter()
			{
				gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase)
				{
					{ "Lighting60Hertz", "image.01_Lighting50Hz" },
					{ "Rotate", "image.05_Flip" },
				};
			}

			/// <summary>
			/// Writes the same key and value into every mapping, so settings shared by the camera
			/// reach each module's copy; with an empty list it adds nothing.
			/// </summary>
			private void AddToResult(ref List<MigrationMapping> resultList, string key, MigrationVariant value)
			{
				foreach (var result in resultList)
					result.Add(key, value);
			}

			public override Interfaces.ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
			{
				var resultList = new List<MigrationMapping>();
				// Collects the notices for the user; only the module name branch appends to it.
				string warningText = string.Empty;
				try
				{
					//Determine how many modules there are
					Dictionary<int, string> modulenumbers = new Dictionary<int, string>();
					// This pass must finish before any value is distributed, because the number of
					// mappings decides how the module name branch below behaves. If no key starts
					// with "./modulechannels", resultList stays empty and AddToResult writes
					// nothing.
					foreach (KeyValuePair<string, MigrationVariant> kvp in Mapping)
					{
						if (kvp.Key.ICaseStartsWith("./modulechannels"))
						{
							// A key such as "./modulechannels/2/x" splits into ".",
							// "modulechannels", "2" and "x", so split[2] holds the module number;
							// keys without a numeric third segment are ignored, and a repeated
							// number is added once.
							string[] split = kvp.Key.Split('/');
							int modulenumber;
							if (split.Length > 2 && int.TryParse(split[2], out modulenumber) && !modulenumbers.ContainsKey(modulenumber))
							{
								modulenumbers.Add(modulenumber, split[2]);
							}
						}
					}
					//Create for each module a new MigrationMapping
					//this will lead to the tar getting migrated to multiple new tars later in the migration process
					foreach (var module in modulenumbers)
						resultList.Add(new MigrationMapping());
					//Parse werte
					foreach (KeyValuePair<string, MigrationVariant> kvp in Mapping)
					{
						if (kvp.Key.ICaseStartsWith("./active"))
						{
							AddToResult(ref resultList, kvp.Key, kvp.Value);
						}
						else if (kvp.Key.ICaseStartsWith("./address"))
						{
							AddToResult(ref resultList, "./Params/connection.host", kvp.Value);
							// The port is not taken from the old settings; every mapping gets the
							// fixed value 80.
							AddToResult(ref resultList, "./Params/connection.port", MigrationVariant.Create(80, ElleviaNodeType.ElleviaInt32));
							continue;
						}
						else if (kvp.Key.ICaseStartsWith("./name"))
						{
							AddToResult(ref resultList, "./Params/connection.user", kvp.Value);
							continue;
						}
						else if (kvp.Key.ICaseStartsWith("./password"))
						{
							if (kvp.Value.ValueType == ElleviaNodeType.ElleviaBytes)
							{
								// Byte values are decrypted with the node's Guid bytes as key and
								// re-encoded for the plugin; any other value type yields a null
								// bytes value.
								string sPass = GscEncryptionHelper.DecryptPassword(kvp.Value.Value.BytesValue, NodeID.ToByteArray());
								var encValue = DBIHelperFunctions.EncodePluginPassword(sPass);
								AddToResult(ref resultList, "./Params/connection.passEnc", MigrationVariant.Create(encValue, ElleviaNodeType.ElleviaBytes));
							}
							else
								AddToResult(ref resultList, "./Params/connection.passEnc", MigrationVariant.Bytes(null));
							continue;
						}
						else if (kvp.Key.ICaseStartsWith("./type"))
						{
							// The old type is replaced by "plugin", and fixed category,
							// description and subcategory values are added alongside it.
							AddToResult(ref resultList, kvp.Key, MigrationVariant.Create("plugin", ElleviaNodeType.ElleviaString));
							AddToResult(ref resultList, "category", MigrationVariant.Create(1, ElleviaNodeType.ElleviaInt32));
							AddToResult(ref resultList, "description", MigrationVariant.Create("#ArecontVision IPC", ElleviaNodeType.ElleviaString));
							AddToResult(ref resultList, "subcategory", MigrationVariant.Create(0, ElleviaNodeType.ElleviaInt32));
							continue;
						}
						else if (kvp.Key.ICaseStartsWith("./modulename"))
						{
							//If there were multiple modules
							if (resultList.Count > 1)
							{
								// With several modules, only a wide string value is handled; any
								// other type leaves the name out of every mapping.
								if (kvp.Value.ValueType == ElleviaNodeType.ElleviaWideString)
								{
									// Numbering counts from 1 in resultList order: with name "Cam"
									// and two modules the mappings get "Cam-1" and "Cam-2" with
									// channel numbers 1 and 2, plus one warning line each.
									int modulenumber = 1;
									foreach (var result in resultList)
									{
										result.Add(kvp.Key, MigrationVariant.Create(kvp.Value.AsString() + "-" + modulenumber.ToString(), ElleviaNodeType.ElleviaWideString));
										//Add the channelnumber parameter to assign the matching channel to each camera
										result.Add("./Params/stream.storage.channelnumber", MigrationVariant.Create(modulenumber, ElleviaNodeType.ElleviaInt32));
										warningText += "\nThe ArecontVision-Camera ";
										warningText += kvp.Value.AsString();
										warningText += " was converted to an Arecont-Vision-Plugin named: ";
										warningText += kvp.Value.AsString();
										warningText += "-" + modulenumber.ToString();
										warningText += "! Check Settings!";
										modulenumber++;
									}
								}
							}
							else
							{
								// With one module the name is copied unchanged; with none, nothing
								// is added but the warning is still appended.
								AddToResult(ref resultList, kvp.Key, kvp.Value);
								warningText += string.Format("The ArecontVision-Camera {0} was converted to an Arecont-Vision-Plugin! Check Settings!", kvp.Value.AsString());
							}
							continue;
						}
						else if (kvp.Key.ICaseStartsWith("./serialnumber"))
						{
							// The original value type is kept while the value becomes a fixed
							// template string.
							AddToResult(ref resultList, kvp.Key, MigrationVariant.Create("ArecontVision IPC {inc:n}", kvp.Value.ValueType));
							continue;
						}
						else if (kvp.Key.ICaseStartsWith("./subtype"))
						{
							AddToResult(ref resultList, kvp.Key, MigrationVariant.Create("ArecontVision IPC", kvp.Value.ValueType));
							continue;
						}
						else if (kvp.Key.ICaseStartsWith("./modulechannels"))
						{
							string[] split = kvp.Key.Split('/');
							int modulenumber;
							// The module's place among the module numbers found above picks its
							// entry in resultList, so modules 1 and 2 go to entries 0 and 1.
							if (split.Length > 2 && int.TryParse(split[2], out modulenumber) && (modulenumber = new List<int>(modulenumbers.Keys).IndexOf(modulenumber)) >= 0)
							{
								string pattern = "./modulechannels/" + split[2] + "/";
								// For a key with a segment after the module number this gives 0; a
								// key that ends right after the number, such as
								// "./modulechannels/2", has no trailing slash, gives -1 and is
								// skipped.
								int index = kvp.Key.LastIndexOf(pattern, StringComparison.CurrentCultureIgnoreCase);

								if (index >= 0)
								{

									string pattern2 = pattern + "params/";
									if (kvp.Key.ICaseStartsWith(pattern2))
									{
										if (kvp.Key.LastIndexOf(pattern2, StringComparison.CurrentCultureIgnoreCase) >= 0)
										{
											//Get parameter name of modulechannl parameter
											var paramName = kvp.Key.Substring(kvp.Key.LastIndexOf(@"/") + 1);
											// paramName is only the last path segment, so deeper
											// paths under params fall back to their final name.
											if (gscElleviaParamMap.ContainsKey(paramName))
											{
												//If parameter is internal negated add inverted parameter
												if (gscElleviaParamMap[paramName] == "image.01_Lighting50Hz")
												{
													// The old 60 Hz flag is the inverse of the new 50 Hz
													// flag, so true becomes false; a value that is not a
													// bool is dropped.
													if (kvp.Value.ValueType == ElleviaNodeType.ElleviaBool)
													{
														bool newVal = kvp.Value.Value.BoolValue;
														resultList[modulenumber].Add("./Params/" + gscElleviaParamMap[paramName], MigrationVariant.Create(!newVal, ElleviaNodeType.ElleviaBool));
													}
												}
												else
												{
													//add newly mapped parameter
													resultList[modulenumber].Add("./Params/" + gscElleviaParamMap[paramName], kvp.Value);
												}
											}
											else
											{
												//defined param not mapped to niewer version, we keep it anyway become we don't know if its needed later
												resultList[modulenumber].Add(@"./Params/__gsc__" + paramName, kvp.Value);
											}
										}
									}
									else
									{
										var paramName = kvp.Key.Substring(kvp.Key.LastIndexOf(@"/") + 1);
										index += pattern.Length;
										// Other channel keys move under the fixed folder "0000" in
										// the module's own mapping, e.g. "./modulechannels/2/a/b"
										// becomes "./modulechannels/0000/a/b"; a leaf named
										// exactly "id" is set to Int32 0 instead of its old value.
										if (paramName == "id")
										{
											resultList[modulenumber].Add(@"./modulechannels/" +
												"0000" + "/" +
												kvp.Key.Substring(index), MigrationVariant.Create(0, ElleviaNodeType.ElleviaInt32));
										}
										else
										{
											resultList[modulenumber].Add(@"./modulechannels/" + 
												"0000" + "/" +
												kvp.Key.Substring(index), kvp.Value);
										}

									}
								}
							}
							continue;
						}
						//Paste gsc values on root node
						else
						{
							// The key keeps its path but gets "__gsc__" before its last segment,
							// e.g. "./foo/bar" becomes "./foo/__gsc__bar"; a key without "/" makes
							// Substring throw, which goes to the catch below.
							var index = kvp.Key.LastIndexOf(@"/");
							var smodString = kvp.Key.Substring(0, index);
							AddToResult(ref resultList, smodString + "/" + "__gsc__" + kvp.Key.Substring(index + 1), kvp.Value);
						}
					}
				}
				catch (Exception)
				{
					// Stops in an attached debugger, then rethrows with the original stack so the
					// caller still sees the failure.
					if (Debugger.IsAttached)
						Debugger.Break();
					throw;
				}
				// The list holds one mapping per module found, in the order of the first pass.
				return new Interfaces.ExtConversionResult(resultList, Interfaces.ExtConversionWalkthrough.Conversion, warningText);
			}
		}

	}
}
