using System;
using SetupMigration;

namespace SetupMigration.Example
{
    /// <summary>
    /// Does what the WPF front end's MainViewModel does, without the UI:
    /// SetupMigration.Example &lt;source setup&gt; &lt;target setup&gt;. Run it from bin/, where the plug-ins are.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: SetupMigration.Example <source setup> <target setup>");
                return 2;
            }
            var controller = new MigrationController();
            controller.Initialize();
            var result = controller.LoadGscSetupFile(args[0]);
            Console.WriteLine("Load: " + result);
            if (result != GscSetupImportResult.Complete)
                return 1;
            controller.Convert();
            controller.Save(args[1]);
            Console.WriteLine(controller.ConversionResult.LogXml);
            return 0;
        }
    }
}
