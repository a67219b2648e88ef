/*
 * Registers a hardware converter for the "plugin" and "GscHUTH" pair, with the class exported for
 * MEF composition. The converter copies a node's setup mapping entry by entry into a new
 * MigrationMapping. Licensed module-channel entries are kept as useless notes. Subtype values
 * become "HUTH" with their original value type. Terminal Systemtime keys lose their last letter,
 * and all other entries pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SetupMigration.Interfaces;
using System.ComponentModel.Composition;

namespace SetupMigration.Extensions
{
  [Export(typeof(ISetupMigrationExtension))]
  public class HUTHExtension : ISetupMigrationExtension
  {
    public void SetRegistration(ISetupMigrationRegistration registration)
    {
      registration.SetConverter(new HUTHConverter(), "plugin", "GscHUTH");
    }

    #region --------------------------------------------------------------- Converter

    internal class HUTHConverter : ISetupMigrationHardwareConverter
    {
      public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
      {
        MigrationMapping mig = new MigrationMapping();


        try
        {
          // Only the first matching branch applies, so a key that fits several patterns is handled
          // by the earliest test.
          foreach (KeyValuePair<string, MigrationVariant> vptr in Mapping)
          {
            // The wildcard matches any channel name, and every match is kept but marked useless
            // rather than copied.
            if (StringEx.IsLike(vptr.Key, "./modulechannels/*/Licensed", StringComparer.CurrentCultureIgnoreCase))
            {
              MigrationNote note = new MigrationNote { NoteType = MigrationNote.Type.Useless, Message = "Unnecessary in G-Core" };
              mig.Add(vptr, note);
            }
            else if (vptr.Key.ICaseStartsWith("./subtype"))
            {
              // The key is kept and only the value is replaced, reusing the old value's type.
              mig.Add(vptr.Key, MigrationVariant.Create("HUTH", vptr.Value.ValueType));
            }
            else if (StringEx.IsLike(vptr.Key, "./Params/Terminal.*.Extended.Systemtime", StringComparer.CurrentCultureIgnoreCase))
            {
              //  full name is "./Params/Terminal.08.Extended.Systemtime"
              //  query ends at "Systemtime"
              //  remove last letter "e"
              string key_short = vptr.Key.Remove(vptr.Key.LastIndexOf("Extended.Systemtime")) + "Extended.Systemtim";
              mig.Add(key_short, vptr.Value);
            }
            else
            {
              mig.Add(vptr);
            }
          }
        }
        catch (Exception)
        {
          if (Debugger.IsAttached)
            Debugger.Break();
          // A bare throw rethrows the exception with its original stack trace after the optional
          // debugger break.
          throw;
        }

        return new ExtConversionResult(mig);
      }
    }

    #endregion
  }
}
