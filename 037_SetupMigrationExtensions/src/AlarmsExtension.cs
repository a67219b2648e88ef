/*
 * Registers a converter for the "/Alarms" path, which copies each entry of the incoming mapping
 * unchanged into a new MigrationMapping and returns it as a plain conversion result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using SetupMigration.Interfaces;

namespace SetupMigration.Extensions
{
  [Export(typeof(ISetupMigrationExtension))]
  public class AlarmsExtension : ISetupMigrationExtension
  {
    public void SetRegistration(ISetupMigrationRegistration registration)
    {

      registration.SetConverter(new AlarmsConverter()
        , @"/Alarms"
      );
    }


    internal class AlarmsConverter : ISetupMigrationSystemConverter
    {
      public override ExtConversionResult Convert(Guid NodeID, Dictionary<String, MigrationVariant> Mapping)
      {
        var tmp = new MigrationMapping();

        try
        {

          // Entries are copied as they are, with no key or value changes.
          foreach (KeyValuePair<String, MigrationVariant> item in Mapping)
          {
            tmp.Add(item);
          }
        }
        catch (Exception)
        {
          // A failed copy pauses an attached debugger, then rethrows the same exception with its
          // stack trace intact.
          if (Debugger.IsAttached)
          {
            Debugger.Break();
          }
          throw;
        }
        // Conversion marks the section as plainly converted.
        return new ExtConversionResult(tmp, ExtConversionWalkthrough.Conversion, "");
      }
    }
  }
}
