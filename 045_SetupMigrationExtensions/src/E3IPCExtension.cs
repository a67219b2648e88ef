/*
 * Registers, through a MEF export, a converter for "plugin" nodes matching "E3 IPC*" that rewrites
 * their setup entries into the target layout. Convert checks each incoming entry by
 * case-insensitive key prefix. It copies some entries unchanged, replaces some node attributes
 * with fixed values, and renames parameters through a static lookup table. Parameters missing from
 * the table are kept under a prefixed name with an info note, and a TvSystem parameter is added at
 * the end. Any exception breaks into an attached debugger and is then rethrown.
 */
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace SetupMigration.Extensions
{
  [Export(typeof(ISetupMigrationExtension))]
  public class E3IPCExtension : ISetupMigrationExtension
  {
    public void SetRegistration(ISetupMigrationRegistration registration)
    {
      // Hands the converter to the registration together with the "plugin" key and the "E3 IPC*"
      // pattern.
      registration.SetConverter(new E3IPCConverter(), "plugin", "E3 IPC*");
    }

    internal class E3IPCConverter : ISetupMigrationHardwareConverter
    {
      /// <summary>
      /// Keys are the last path segment of a source parameter, and lookup ignores case under the
      /// current culture, so "Connection.Host" finds "connection.host". Values are the names
      /// written under "./Params/".
      /// </summary>
      static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase)
      {
        { "absolute-PTZ.DelayAfterMove", "ptz.Absolute.DelayAfterMove" },
        { "absolute-PTZ.Enable", "ptz.Absolute.Enable" },
        { "absolute-PTZ.PeriodicalPrompt", "ptz.Absolute.PeriodicalPrompt" },
        { "absolute-PTZ.Timeout", "ptz.Absolute.Timeout" },
        { "connection.host", "connection.host" },
        { "connection.httpsport", "connection.httpsport" },
        { "connection.pass", "connection.passEnc" },
        { "connection.port", "connection.port" },
        { "connection.rtspport", "connection.rtspport" },
        { "connection.user", "connection.user" },
        { "failover.aware", "failover.aware" },
        { "failover.channel", "failover.channel" },
        { "stream.live.encoder", "TODO_1" },
        { "stream.live.encoder-channel", "TODO_2" },
        { "stream.live.gop_size", "stream.live.gop_size" },
        { "stream.live.h264-bitrate-mode", "stream.live.bitrate.h264-bitrate-mode" },
        { "stream.live.transfer", "TODO_3" },
        { "stream.merge-method", "TODO_4" },
        { "stream.storage.encoder", "TODO_5" },
        { "stream.storage.encoder-channel", "TODO_6" },
        { "stream.storage.gop_size", "stream.storage.gop_size" },
        { "stream.storage.h264-bitrate-mode", "stream.storage.bitrate.h264-bitrate-mode" },
        { "stream.storage.transfer", "TODO_7" },
        { "system.Fisheye.Mode", "system.Fisheye.Mode" },
        { "system.Fisheye.RefreshRate", "system.Fisheye.RefreshRate" },
        { "system.PTZ.DelayPTZ", "TODO_8" },
        { "system.PTZ.SpeedByZoom", "TODO_9" },
        { "x.disable.dls-control", "x.disable.dls-control" },
        { "x.disable.fps-control", "x.disable.fps-control" },
        { "x.disable.quality-control", "x.disable.quality-control" },
        { "x.disable.resolution-control", "x.disable.resolution-control" },
        { "x.fixed.fps", "x.fixed.fps" },
        { "x.fixed.quality", "x.fixed.quality" },
        { "x.fixed.resolution", "x.fixed.resolution" },
      };

      public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
      {
        var result = new MigrationMapping();

        try
        {
          foreach (var entry in Mapping)
          {
            // The first matching prefix wins, and these are prefix tests, so a key such as
            // "./typeX" is also taken here. Entries that match no branch are left out of the
            // result.
            if (entry.Key.ICaseStartsWith("./active") || entry.Key.ICaseStartsWith("./category") || entry.Key.ICaseStartsWith("./modulename") || entry.Key.ICaseStartsWith("./type"))
            {
              result.Add(entry);
            }
            else if (entry.Key.ICaseStartsWith("./serialnumber"))
            {
              // Only the content is replaced; the value type is taken from the source entry, as in
              // the next branches.
              result.Add(entry.Key, MigrationVariant.Create("E3 IPC {inc:n}", entry.Value.ValueType));
            }
            else if (entry.Key.ICaseStartsWith("./subcategory"))
            {
              result.Add(entry.Key, MigrationVariant.Create(-858993460, entry.Value.ValueType));
            }
            else if (entry.Key.ICaseStartsWith("./description"))
            {
              result.Add(entry.Key, MigrationVariant.Create("#G-Cam/E3 IPC", entry.Value.ValueType));
            }
            else if (entry.Key.ICaseStartsWith("./subtype"))
            {
              result.Add(entry.Key, MigrationVariant.Create("E3 IPC", entry.Value.ValueType));
            }
            else if (entry.Key.ICaseStartsWith("./inputs") || entry.Key.ICaseStartsWith("./outputs") || entry.Key.ICaseStartsWith("./modulechannels"))
            {
              result.Add(entry);
            }
            else if (entry.Key.ICaseStartsWith("./params"))
            {
              // Takes the text after the last slash, so "./Params/connection.pass" gives
              // "connection.pass".
              var paramName = entry.Key.Substring(entry.Key.LastIndexOf('/') + 1);

              if (gscElleviaParamMap.ContainsKey(paramName))
              {
                // The password is recognised by its target name after the table lookup. It is
                // encoded from its string form and stored as bytes rather than copied.
                if (gscElleviaParamMap[paramName] == "connection.passEnc")
                {
                  var encPass = DBIHelperFunctions.EncodePluginPassword(entry.Value.AsString());
                  result.Add("./Params/" + gscElleviaParamMap[paramName], MigrationVariant.Create(encPass, ElleviaNodeType.ElleviaBytes));
                }
                else
                {
                  result.Add("./Params/" + gscElleviaParamMap[paramName], entry.Value);
                }
              }
              else
              {
                // Unmapped parameters are kept under a "__gsc__" prefix and flagged with an
                // informational note.
                result.Add("./Params/__gsc__" + paramName, entry.Value, new MigrationNote() { NoteType = MigrationNote.Type.Info });
              }
            }
          }

          // Added after the loop whatever the input, as an empty string.
          result.Add("./Params/system.TvSystem", MigrationVariant.Create(string.Empty, ElleviaNodeType.ElleviaString));
        }
        catch (Exception)
        {
          // The bare throw keeps the original stack trace.
          if (Debugger.IsAttached) { Debugger.Break(); }
          throw;
        }

        return new ExtConversionResult(result, ExtConversionWalkthrough.Conversion, "");
      }
    }
  }
}
