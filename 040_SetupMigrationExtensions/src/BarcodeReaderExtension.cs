/*
 * Rewrites one node's migration mapping through a converter that is registered under the "plugin"
 * category. Each incoming entry is tested in order against fixed key patterns. Some entries are
 * kept with an informational note, two have their values replaced by fixed strings, and the rest
 * are copied unchanged. During the copy, the numeric IDs in scanner parameter keys are collected.
 * Those IDs then drive the per-scanner defaults and the scanner count, which are added together
 * with a fixed block of default parameters.
 */
namespace SetupMigration.Extensions {
    using Interfaces;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System;
    using System.ComponentModel.Composition;

    [Export(typeof(ISetupMigrationExtension))]
    public class BarcodeReaderExtension : ISetupMigrationExtension {
        public void SetRegistration (ISetupMigrationRegistration registration) {
            // Each call creates a new converter, which has no fields, so no state carries from one
            // conversion to the next.
            registration.SetConverter(new BarcodeReaderConverter(), "plugin", "Barcode Reader");
        }

        internal class BarcodeReaderConverter : ISetupMigrationHardwareConverter {

            #region ISetupMigrationHardwareConverter Members

            /// <summary>
            /// NodeID is never read, and only the Mapping entries shape the output.
            /// </summary>
            public override ExtConversionResult Convert (Guid NodeID, Dictionary<string, MigrationVariant> Mapping) {
                MigrationMapping result = new MigrationMapping();

                try {
                    // Holds the distinct scanner numbers in first-seen order, and its size becomes
                    // Scanner.Count, so IDs 0 and 5 give a count of 2, not 6.
                    List<int> scannerIDs = new List<int>();

                    // The branches are checked top to bottom and only the first match applies. The
                    // prefix tests ignore case under the current culture, so "./Description" and
                    // "./descriptionText" both take the description branch.
                    foreach (var entry in Mapping) {
                        //If licensed info came from G-Server skip it
                        if (StringEx.IsLike(entry.Key, "./modulechannels/*/Licensed", StringComparer.CurrentCultureIgnoreCase)) { 
                            // The entry is recorded with a note rather than dropped silently, so
                            // the report shows why it was not carried over.
                            result.Add(entry, new MigrationNote {
                                NoteType = MigrationNote.Type.Info,
                                Message = "Unnecessary in G-Core"
                            });
                        }
                        else if (entry.Key.ICaseStartsWith("./description")) {
                            result.Add(entry, new MigrationNote {
                                NoteType = MigrationNote.Type.Info,
                                Message = "Unnecessary in G-Core - ScanConnect comes without a description parameter"
                            });
                        }
                        else if (entry.Key.ICaseStartsWith("./serialnumber")) {
                            // This branch and the subtype branch swap in a fixed string but keep
                            // the entry's original value type.
                            result.Add(entry.Key, MigrationVariant.Create("ScanConnectPlugin", entry.Value.ValueType));
                        }
                        else if (entry.Key.ICaseStartsWith("./subtype")) {
                            result.Add(entry.Key, MigrationVariant.Create("ScanConnect", entry.Value.ValueType));
                        }
                        else {
                            // The entry is copied before the scanner check, so scanner parameters
                            // are both kept and counted.
                            result.Add(entry);
                            if (entry.Key.ICaseStartsWith ("./Params/Scanner.")) {
                                // For "./Params/Scanner.3.Port" the prefix is cut by its length,
                                // leaving "3.Port", and the text before the first dot, "3", is
                                // parsed. A key with no dot after the number, such as
                                // "./Params/Scanner.3", or a non-numeric part, such as
                                // "Scanner.A.Port", adds no ID.
                                string sScannerId = entry.Key.Remove(0, "./Params/Scanner.".Length);
                                int scannerID;
                                int dotIndex = sScannerId.IndexOf(".");
                                // The Contains check records each ID once, even though each
                                // scanner has many parameter keys.
                                if (dotIndex >= 0 && int.TryParse(sScannerId.Remove(dotIndex), out scannerID) && !scannerIDs.Contains(scannerID)) {
                                    scannerIDs.Add(scannerID);
                                }
                            }
                        }
                    }

                    // These keys go under "./Params/" beside the scanner parameters read above.
                    scannerIDs.ForEach(x => {
                        result.Add($"./Params/Scanner.{x}.IsActive", MigrationVariant.Create(true, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaBool));
                    });
                    scannerIDs.ForEach(x => {
                        // Each collected scanner gets an empty termination-character string by
                        // default.
                        result.Add($"./Params/Scanner.{x}.Ser.TerminationChars", MigrationVariant.Create("", ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaString));
                    });

                    // This factory lets the list below be written as short calls, with the
                    // compiler inferring the tuple type of name, value and node type.
                    var PropsToAdd = new Func<string, object, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType, Tuple<string, object, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType>>((name, value, type) => Tuple.Create(name, value, type));
                    // These entries are added for every node whatever the input, and Scanner.Count
                    // is the only value computed from it.
                    var ToAdd = new List<Tuple<string, object, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType>>() {
                        PropsToAdd("Scanner.Count", scannerIDs.Count, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaInt32),
                        PropsToAdd($"Area.Count", 0, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaInt32),
                        PropsToAdd($"AdvancedOutput.Active", true, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaBool),
                        PropsToAdd($"AdvancedOutput.Count", 0, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaInt32),
                        PropsToAdd("AdvancedOutput.SendActionWithoungProcessing", false, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaBool),
                        PropsToAdd("Options.SendActionAtDeregistration", true, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaBool),
                        PropsToAdd("Options.SendActionAtRegistration", true, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaBool),
                        PropsToAdd("Options.SubscribeBarcodeData", false, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaBool),
                        PropsToAdd("Options.SubscribeDigitalInput", false, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaBool),
                        PropsToAdd("Options.SubscribeLogBarcodeData", false, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaBool),
                        PropsToAdd("Options.SubscribeLogBarcodeID", false, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaBool),
                        PropsToAdd("TACI.CommandRegularExpression", string.Empty, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaString),
                        PropsToAdd("TACI.CommandTerminationChars", "{CR}{LF}", ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaString),
                        PropsToAdd("TACI.FileScanConnectMode", false, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaBool),
                        PropsToAdd("TACI.FormatASCIIReply", "{0};{1}{2}", ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaString),
                        PropsToAdd("TACI.FormatBinaryReply", "0000{0}{1}", ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaString),
                        PropsToAdd("TACI.FormatReceivedActions", ":{0}{CR}{LF}", ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaString),
                        PropsToAdd("TACI.MaxTCPConnections", 100, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaInt32),
                        PropsToAdd("TACI.SendAllActions", true, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaBool),
                        PropsToAdd("TACI.TCPEnabled", false, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaBool),
                        PropsToAdd("TACI.TCPPort", 13010, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaInt32),
                        PropsToAdd("TACI.TCPSendReply", true, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaBool)
                    };

                    // The "./Params/" prefix is added here, so the names in the list stay
                    // relative.
                    ToAdd.ForEach(x => result.Add("./Params/" + x.Item1, MigrationVariant.Create(x.Item2, x.Item3)));
                }
                catch (Exception) {
                    // With a debugger attached, execution stops here first, and the bare throw
                    // then rethrows the same exception with its stack trace intact.
                    if (Debugger.IsAttached)
                        Debugger.Break();

                    throw;
                }

                return new ExtConversionResult(result);
            }

            #endregion
        }
    }
}
