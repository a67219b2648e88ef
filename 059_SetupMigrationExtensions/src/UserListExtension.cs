/*
 * Converts the settings of one user-list node during setup migration, registered through MEF for
 * the "/UserList" path. Convert walks every mapping entry and sorts each one by a case-insensitive
 * substring match on its key. Password keys are reset or passed on, depending on the user's rights
 * bits. Rights lose one bit, and other known keys are passed through unchanged with notes.
 */
using System;
using System.ComponentModel.Composition;
using SetupMigration.Interfaces;
using System.Collections.Generic;
using System.Diagnostics;
using ALVEZO.Ellevia.Wrapper.DBI;

namespace SetupMigration.Extensions
{
    [Export(typeof(ISetupMigrationExtension))]
    public class UserListExtension : ISetupMigrationExtension
    {
        const string defpw = "masterkey";

        #region ISetupMigrationExtension Members

        /// <summary>
        /// Registration is the only link between the host and the converter, so the path string
        /// decides which nodes reach Convert.
        /// </summary>
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            registration.SetConverter(new UserListConverter(), "/UserList");
        }

        #endregion

        internal class UserListConverter : ISetupMigrationSystemConverter
        {

            /// <summary>
            /// Builds a fresh result mapping. The input dictionary is only read, never changed.
            /// </summary>
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping Results = new MigrationMapping();
                try
                {
                    foreach (KeyValuePair<string, MigrationVariant> Item in Mapping)
                    {
                        // Checks run in this order, so a key that contains both "Password" and
                        // "UserRights" is handled as a password.
                        if (StringEx.Contains(Item.Key, "Password", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The "./UserRights" entry must exist, because the dictionary indexer
                            // throws on a missing key. Only bit value 1 is tested.
                            if (Mapping["./UserRights"] != null && (Mapping["./UserRights"].Value.Int32Value & 1) == 1)
                            {
                                // The default password is encoded before it is stored, so it is
                                // kept in the same string form as other passwords.
                                string encpw = DBIHelperFunctions.InternalEncodeString(defpw, null);
                                //if admin, reset password to factory default 'masterkey'
                                Results.Add(Item.Key, MigrationVariant.Create(encpw, ElleviaNodeType.ElleviaString), new MigrationNote() { NoteType = MigrationNote.Type.Info, Message = "Password of admin changed to default value. Reenter password in G-Set." });
                            }
                            else
                            {
                                // else use old password
                                Results.Add(Item.Key, MigrationVariant.Create(Item.Value.Value.StringValue, ElleviaNodeType.ElleviaString), new MigrationNote() { NoteType = MigrationNote.Type.Failed, Message = "Password cannot be converted, user unable to login until reentering of password in G-Set." });
                            }

                        }
                        else if (StringEx.Contains(Item.Key, "UserRights", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Clears bit value 32 and keeps every other bit; for example, rights
                            // 33 become 1.
                            Results.Add(Item.Key, MigrationVariant.Create(Item.Value.Value.Int32Value & ~32, ElleviaNodeType.ElleviaInt32), new MigrationNote() { NoteType = MigrationNote.Type.Useless, Message = "UserRight CWAT has been removed in G-Core" });
                        }
                        else if (StringEx.Contains(Item.Key, "BlockMotionPrivacyZones", StringComparison.CurrentCultureIgnoreCase))
                        {
                            Results.Add(Item.Key, Item.Value, new MigrationNote() { NoteType = MigrationNote.Type.Useless, Message = "Motion privacy masking removed from user settings in G-Core" });
                        }
                        else
                        {
                            Results.Add(Item);
                        }
                    }
                }
                catch (Exception)
                {
                    // Stops in the debugger only when one is attached. The bare throw then passes
                    // the exception on with its stack trace kept.
                    if (Debugger.IsAttached) Debugger.Break();
                    throw;
                }
                // The result is always a plain conversion, with an empty message.
                return new ExtConversionResult(Results, ExtConversionWalkthrough.Conversion, "");
            }

        }
    }
}
