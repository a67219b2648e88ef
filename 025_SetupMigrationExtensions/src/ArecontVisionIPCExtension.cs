using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace SetupMigration.Extensions
{
  /// <summary>
  /// Common string extensions.
  /// </summary>
  internal static class ICaseStringExtensions
  {
    /// <summary>
    /// A case ignoring StartsWith.
    /// </summary>
    /// <param name="str">The str.</param>
    /// <param name="cmp">The string <paramref name="cmp"/> is to begin with.</param>
    /// <returns>True, if the string starts with <paramref name="cmp"/>.</returns>
    internal static bool ICaseStartsWith(this string str, string cmp)
    {
      return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
    }
  }
  /// <summary>
  /// Setup migration plugin to convert ArecontVision IP camera systems.
  /// </summary>
  [Export(typeof(ISetupMigrationExtension))]
  public class ArecontVisionIPCExtension : ISetupMigrationExtension
  {
    /// <summary>
    /// The setup migration registration.
    /// </summary>
    /// <param name="registration">The setup migration registration.</param>
    /// <remarks>This is shared by all setup migration plug-ins.</remarks>
    public void SetRegistration(ISetupMigrationRegistration registration)
    {
      // The converter is registered for module names matching "AVIPCam*" in the "plugin" category.
      registration.SetConverter(new ArecontVisionIPCExtensionConverter(),
        "plugin",
        "AVIPCam*");
    }
    /// <summary>
    /// Entries whose key matches none of the prefixes are dropped from the result without any note.
    /// </summary>
    internal class ArecontVisionIPCExtensionConverter : ISetupMigrationHardwareConverter
    {
      /// <summary>
      /// GSC parameter name to GSetup parameter name map.
      /// </summary>
      static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase)
      {
      { "Net.01_IP-Address", "connection.host" },
      { "Net.02_Port",       "connection.port" },
      { "Net.03_Username",   "connection.user" },
      { "Net.04_Password",   "connection.passEnc" },
      };
      /// <summary>
      /// Converts the legacy.
      /// </summary>
      /// <param name="NodeID">The node ID.</param>
      /// <param name="Mapping">The mapping.</param>
      /// <returns>The conversion result.</returns>
      public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
      {
        MigrationMapping conversions = new MigrationMapping();

        try
        {
          foreach (var item in Mapping)
          {
            // Prefix tests ignore case under the current culture, and the order of branches
            // matters: "./subtype" must not reach a "./type" test first, which is why "./type"
            // sits in the first group only as an exact prefix of its own keys.
            if(item.Key.ICaseStartsWith("./active")
              || item.Key.ICaseStartsWith("./category")
              || item.Key.ICaseStartsWith("./modulename")
              || item.Key.ICaseStartsWith("./subcategory")
              || item.Key.ICaseStartsWith("./type"))
            {
              conversions.Add(item);
            }
            else if (item.Key.ICaseStartsWith("./serialnumber"))
            {
              // Every converted camera gets the same serial number pattern; "{inc:n}" is left as
              // literal text for the registration side to expand.
              conversions.Add(item.Key, MigrationVariant.Create("ArecontVision IPC {inc:n}", item.Value.ValueType));
            }
            else if (item.Key.ICaseStartsWith("./description"))
            {
              conversions.Add(item.Key, MigrationVariant.Create("#ArecontVision IPC", item.Value.ValueType));
            }
            else if (item.Key.ICaseStartsWith("./subtype"))
            {
              conversions.Add(item.Key, MigrationVariant.Create("ArecontVision IPC", item.Value.ValueType));
            }
            else if (item.Key.ICaseStartsWith("./inputs")
              || item.Key.ICaseStartsWith("./outputs")
              || item.Key.ICaseStartsWith("./modulechannels"))
            { // cam in- out-puts from protocol unchanged!
              conversions.Add(item);
            }
            else if (item.Key.ICaseStartsWith("./params"))
            {
              // Only the text after the last '/' is looked up, so "./Params/Net.02_Port" yields
              // "Net.02_Port"; a key with no '/' after "./params" would be used whole.
              string key = item.Key.Substring(item.Key.LastIndexOf('/') + 1);

              if (gscElleviaParamMap.ContainsKey(key))
              {
                // mapped parameters!
                if (gscElleviaParamMap[key] == "connection.passEnc")
                {
                  // The password is stored encoded as bytes under "connection.passEnc" instead of
                  // passing the plain string on like the other mapped parameters.
                  byte[] rgbEncodedPass = DBIHelperFunctions.EncodePluginPassword(item.Value.AsString());
                  conversions.Add("./Params/" + gscElleviaParamMap[key], MigrationVariant.Create(rgbEncodedPass, ElleviaNodeType.ElleviaBytes));
                }
                else
                {
                  conversions.Add("./Params/" + gscElleviaParamMap[key], item.Value);
                }
              }
              else
              {
                // other!
                conversions.Add("./Params/__gsc__" + key, item.Value,
                  new MigrationNote() { NoteType = MigrationNote.Type.Info });
              }
            }
          }
        }
        catch (Exception)
        {
          // Breaks into an attached debugger before rethrowing, so a failing entry can be
          // inspected; without a debugger the exception just propagates unchanged.
          if (Debugger.IsAttached) Debugger.Break();
          throw;
        }
        // A plain conversion and an empty message are returned, even when unknown parameters were
        // flagged.
        return new ExtConversionResult(conversions, ExtConversionWalkthrough.Conversion, "");
      }
    }
  }
}
