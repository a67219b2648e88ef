/*
 * Translates a Gsc match action string into an Ellevia one by passing it through the native Gsc
 * and Ellevia action libraries. First the input, without its '@' prefix, is parsed as an Ellevia
 * action that serves as a template of the parameters present. Next the Gsc library parses the full
 * string as a match action, extracts the plain action and writes it out as UTF-8 text, which the
 * Ellevia library then converts. The converted action is trimmed to the template's parameters and
 * returned with an "@ " prefix, and problems are reported through note.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using ALVEZO.Ellevia.Actions;

namespace SetupMigration
{
    public static class GscMatchActionStringToElleviaMatchActionStringTranslator
    {
        /// <summary>
        /// elleviaActionString stays empty unless conversion produces an action. note becomes Info
        /// when a Comment is dropped and is replaced by a Failed note when conversion is rejected
        /// or throws. If a native call just returns no handle or false, note can remain null or
        /// Info while the result is empty.
        /// </summary>
        unsafe public static void TryTranslate(string gscMatchActionString, out string elleviaActionString, out MigrationNote note)
        {
            elleviaActionString = string.Empty;
            note = null;
            Boolean hasMatchPrefix = gscMatchActionString.StartsWith("@");
            // Creating the template happens outside the try, so exceptions from it reach the
            // caller. Only leading '@' and space characters are trimmed.
            var actionTemplate = ElleviaAction.Create(hasMatchPrefix ? gscMatchActionString.TrimStart(new char[] { '@' ,' ' }) : gscMatchActionString);
            // Erasing Comment from the template also keeps it out of the result, because the
            // filter below drops every parameter the template lacks.
            if (actionTemplate.Parameters["Comment"].Exists()) {
                note = new MigrationNote() { NoteType = MigrationNote.Type.Info, Message = string.Format("Parameter Comment ({0}) removed from action string.", actionTemplate.Parameters["Comment"].AsString()) };
                actionTemplate.Parameters["Comment"].Erase();
            }

            // now get the match action
            ElleviaAction resultAction = null;
            char* buffer = null;
            try
            {
                // The native parser gets the untrimmed string, '@' included, and its length in
                // UTF-16 chars.
                IntPtr gscMatchAction = GscActionsDLL.GscAct_CreateFromTextBufferW(gscMatchActionString, (uint)gscMatchActionString.Length,
                                                                      2, // 2 == GSC_EC_MATCH_ACTION
                                                                      false, // useUTF8Encoding
                                                                      IntPtr.Zero); // readChars 
                if (gscMatchAction != IntPtr.Zero)
                {
                    // get the action from the match action (without any match data)
                    IntPtr action;
                    if (GscActionsDLL.GscMatchAct_CreateActionFromTemplate(gscMatchAction, IntPtr.Zero, out action) && action != IntPtr.Zero)
                    {
                        var buffSize = 2048u;
                        // Allocated only once both native handles exist; buffer stays null
                        // otherwise.
                        buffer = (char*)Unmanaged.NewAndInit<char>(buffSize);
                        // write the action to a buffer 
                        
                        uint charsWritten = 0;
                        if (GscActionsDLL.GscAct_StoreToTextBufferA(action,
                                                                     new IntPtr(buffer),
                                                                     buffSize,
                                                                     false, // outputAsPlainText
                                                                     true, // useUTF8Encoding
                                                                     out charsWritten))
                        {
                            // convert gsc action string to ellevia action string
                            string elleviaActionText;
                            // charsWritten serves as the UTF-8 byte count to decode, matching
                            // useUTF8Encoding above.
                            if (ElleviaActionsDLL.GCore_Action_ConvertGscActionTextToElleviaActionText(Marshal.PtrToStringUTF8(new IntPtr(buffer), (int)charsWritten),
                                                                                               out elleviaActionText) && !string.IsNullOrEmpty(elleviaActionText))
                            {
                                resultAction = ElleviaAction.Create(elleviaActionText);
                            }
                            else
                            {
                                // Reached when the Ellevia converter returns false or returns
                                // empty text.
                                note = new MigrationNote() { NoteType = MigrationNote.Type.Failed, Message = "Action doesn't exist anymore." };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the native chain becomes a Failed note carrying its message and
                // is traced; this replaces an earlier Info note.
                note = new MigrationNote { NoteType = MigrationNote.Type.Failed, Message = ex.Message };
                Trace.WriteLine(ex);
            }
            finally
            {
                // The buffer is given back whether or not the conversion threw.
                Unmanaged.Free(buffer);
            }

            if (resultAction != null)
            {
                List<string> listToRemove = new List<string>();
                var enumerator = new ElleviaAction.TParameterEnumerator();
                enumerator.OnEnumerate += (name, type, flag) =>
                {
                    // Keeps only parameters that the template has. Names are collected first and
                    // erased after enumerate returns, so the parameter set is not changed while it
                    // is being enumerated.
                    if (!actionTemplate.Parameters[name].Exists())
                        listToRemove.Add(name);
                };
                resultAction.Parameters.enumerate(enumerator);
                listToRemove.ForEach(x => { resultAction.Parameters[x].Erase(); });
                // The result gets an "@ " prefix whether or not the input started with '@'.
                elleviaActionString = resultAction.ActionText.Insert(0,"@ ");
            }
        }
    }
}
