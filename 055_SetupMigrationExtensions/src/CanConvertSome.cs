/*
 * Registers, through an MEF export, a converter for "plugin" nodes named "GscTelnetActionCommand",
 * and converts their setting mappings. The converter walks the incoming key-to-value mapping once.
 * Descriptive keys are copied unchanged, the serial number and subtype values are replaced with
 * fixed strings, and "./Params" entries are set aside. Each set-aside parameter is then written
 * back twice under new keys, with port and enabled values overridden on one of the copies. Keys
 * that match none of the prefixes are dropped from the result.
 */
using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;


namespace SetupMigration.Extensions
{
    /// <summary>
    /// The export lets MEF composition find this class as an ISetupMigrationExtension.
    /// </summary>
    [Export(typeof(ISetupMigrationExtension))]
    public class CanConvertSome : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            registration.SetConverter(
        new TACIConverter(), "plugin", "GscTelnetActionCommand");
        }

        /// <summary>
        /// Этот класс обслуживает конвертацию устройств типа
        /// GscTelnetActionCommand
        /// </summary>
        internal class TACIConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// NodeID is not read here, so the result depends only on Mapping.
            /// </summary>
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                var result = new MigrationMapping();

                try
                {
                    //  Создаём пустой список
                    List<KeyValuePair<string, MigrationVariant>> ListParam = new List<KeyValuePair<string, MigrationVariant>>();

                    //  В каждой записи мэппинга ищем нужное устройство
                    //  и если находим, то просто переносим её или перезаписываем со сменой плагина
                    foreach (var entry in Mapping)
                    {
                        // These prefix tests ignore case, so "./Type" and "./typeX" both match,
                        // and a matched entry keeps its key and value.
                        if (entry.Key.ICaseStartsWith("./active") ||
                            entry.Key.ICaseStartsWith("./category") ||
                            entry.Key.ICaseStartsWith("./modulename") ||
                            entry.Key.ICaseStartsWith("./subcategory") ||
                            entry.Key.ICaseStartsWith("./type") ||
                            entry.Key.ICaseStartsWith("./description") ||
                            entry.Key.ICaseStartsWith("./inputs") ||
                            entry.Key.ICaseStartsWith("./outputs") ||
                            entry.Key.ICaseStartsWith("./modulechannels"))
                        {
                            result.Add(entry);
                        }
                        else if (entry.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // The value text is replaced, but the original value type is kept.
                            result.Add(entry.Key, MigrationVariant.Create("ElleviaTelnetActionCommandPlugin", entry.Value.ValueType));
                        }
                        else if (entry.Key.ICaseStartsWith("./subtype"))
                        {
                            result.Add(entry.Key, MigrationVariant.Create("Telnet Action Command Interface", entry.Value.ValueType));
                        }
                        else if (entry.Key.ICaseStartsWith("./Params"))
                        {
                            // Добавляем запись в список параметров для преобразования (дальше)
                            ListParam.Add(entry);
                            //  Параметры старого плагина имеют вид:
                            //  ./Params/*ключ*  -  значение - NodeID устройства
                            //  Для каждого такого параметра добавляем по две записи в полный мэппинг
                            //  ./Params/TACI.GSC.*ключ*  -  значение - NodeID устройства
                            //  ./Params/TACI.*ключ*      -  значение - NodeID устройства
                        }
                    }
                    //  В случае TACI мы вставляем строку TACI.GSC перед именем параметра
                    //  аналогично любому прочему Telnet устройству (Telnet.GSC.Connect)
                    ListParam.ForEach(x =>
                    {
                        // Offset 9 falls just past "./Params/", so "./Params/TCPPort" becomes
                        // "./Params/TACI.GSC.TCPPort" and "./Params/TACI.TCPPort".
                        var keyNew = x.Key.Insert(9, "TACI.GSC.");
                        var key2 = x.Key.Insert(9, "TACI.");
                        // Contains is case-sensitive, unlike the prefix checks above.
                        if (x.Key.Contains("TCPPort") || x.Key.Contains("UDPPort"))
                        {
                            result.Add(key2, MigrationVariant.Create(13007, x.Value.ValueType));
                        }
                        else if (x.Key.Contains("TCPEnabled") || x.Key.Contains("UDPEnabled"))
                        {
                            result.Add(key2, MigrationVariant.Create(false, x.Value.ValueType));
                        }
                        else
                        {
                            result.Add(key2, x.Value);
                        }
                        // The TACI.GSC copy always keeps the original value, and the original
                        // "./Params" key itself is never written.
                        result.Add(keyNew, x.Value);
                    });
                }
                catch (Exception)
                {
                    // Breaks into an attached debugger, then rethrows the same exception with its
                    // stack intact.
                    if (Debugger.IsAttached) Debugger.Break();
                    throw;
                }

                // Returns the built mapping marked as a conversion, with an empty message.
                return new ExtConversionResult(result, ExtConversionWalkthrough.Conversion, string.Empty);
            }
        }// TACIConverter
    }// CanConvertSome
}
