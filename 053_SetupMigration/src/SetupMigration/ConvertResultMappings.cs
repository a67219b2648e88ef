/*
 * Holds migration mappings in two lists, successes and failures, and both lists start empty.
 */
using System.Collections.Generic;

namespace SetupMigration
{
    class ConvertResultMappings
    {
        public ConvertResultMappings()
        {
            Succeed = new List<MigrationMapping>();
            Failed = new List<MigrationMapping>();
        }
        public List<MigrationMapping> Succeed;
        public List<MigrationMapping> Failed;
    }
}
