/*
 * Declares the contract between the migration core and its plug-ins. A plug-in's extension object
 * is handed an ISetupMigrationRegistration and registers converters on it: hardware converters
 * under a type and subtype, and software and system converters under a path. Every converter turns
 * a node id and a string-keyed dictionary of MigrationVariant into an ExtConversionResult. That
 * result holds the produced mappings, a walkthrough kind and a description. Software and system
 * converters can also hand default mappings to a callback.
 */
using System;
using System.Collections.Generic;

namespace SetupMigration.Interfaces
{
    /// <summary>
    /// A plug-in assembly exports one of these through MEF; ExtensionHandler hands itself in so the
    /// plug-in can register its converters.
    /// </summary>
    public interface ISetupMigrationExtension
    {
        void SetRegistration(ISetupMigrationRegistration registration);
    }

    public interface ISetupMigrationRegistration
    {
        void SetConverter(ISetupMigrationHardwareConverter c, String type, String subType);
        void SetConverter(ISetupMigrationSoftwareConverter c, String path);
        void SetConverter(ISetupMigrationSystemConverter c, String path);
    }

    public abstract class ISetupMigrationConverter
    {
        public abstract ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping);
    }

    public abstract class ISetupMigrationHardwareConverter : ISetupMigrationConverter
    {
    }

    public abstract class ISetupMigrationSoftwareConverter : ISetupMigrationConverter
    {
        /// <summary>
        /// The base body never calls declare, so a converter that does not override this declares
        /// no defaults.
        /// </summary>
        public virtual void DeclareDefaults(Action<MigrationMapping> declare)
        {
        }
    }

    public abstract class ISetupMigrationSystemConverter : ISetupMigrationConverter
    {
        public virtual void DeclareDefaults(Action<MigrationMapping> declare)
        {
        }
    }

    public enum ExtConversionWalkthrough
    {
        Conversion,
        Dummy,
        DefaultDeclarations,
        ModuleAlreadyConverted,
        ModuleDoesNotExist
    }

    public interface IConversionData
    {
    }

    public class ExtConversionResult
    {
        public ExtConversionResult(MigrationMapping mapping)
            : this(mapping, ExtConversionWalkthrough.Conversion, string.Empty)
        {
        }

        /// <summary>
        /// A null mapping gives a list holding one null entry, not an empty list.
        /// </summary>
        public ExtConversionResult(MigrationMapping mapping, ExtConversionWalkthrough walkthrough, string description)
            : this(new List<MigrationMapping> { mapping }, walkthrough, description)
        {
        }

        public ExtConversionResult(List<MigrationMapping> mappings, ExtConversionWalkthrough walkthrough, string description)
        {
            // The list is kept by reference, so later changes to the caller's list show through
            // Mappings. Only Description is normalized, with null becoming empty.
            Mappings = mappings;
            Walkthrough = walkthrough;
            Description = description ?? string.Empty;
        }

        public List<MigrationMapping> Mappings { get; private set; }
        public ExtConversionWalkthrough Walkthrough { get; private set; }
        public string Description { get; private set; }
    }
}
