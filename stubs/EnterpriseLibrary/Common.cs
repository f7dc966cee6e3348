// Stands in for Microsoft Enterprise Library 3.x (Common and ObjectBuilder): the attributes that tie
// a handler or listener to its configuration type and assembler, and the configuration source that
// reads the program's config file.
using System;
using System.Configuration;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>Names the configuration type that describes a handler or listener.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigurationElementTypeAttribute : Attribute
    {
        public ConfigurationElementTypeAttribute(Type configurationType) { ConfigurationType = configurationType; }
        public Type ConfigurationType { get; private set; }
    }

    public interface IConfigurationSource
    {
        ConfigurationSection GetSection(string sectionName);
    }

    /// <summary>The program's own config file.</summary>
    public class SystemConfigurationSource : IConfigurationSource
    {
        public ConfigurationSection GetSection(string sectionName)
        {
            return ConfigurationManager.GetSection(sectionName) as ConfigurationSection;
        }
    }

    public class ConfigurationReflectionCache
    {
    }

    /// <summary>A section kept as its XML, read by the block that owns it.</summary>
    public abstract class XmlSection : ConfigurationSection
    {
        internal XElement Xml { get; private set; }

        protected override void DeserializeSection(XmlReader reader)
        {
            Xml = XElement.Load(reader);
        }

        internal string Attribute(string name)
        {
            return (string)Xml.Attribute(name);
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder
{
    /// <summary>Names the assembler that builds objects from a configuration type.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AssemblerAttribute : Attribute
    {
        public AssemblerAttribute(Type assemblerType) { AssemblerType = assemblerType; }
        public Type AssemblerType { get; private set; }
    }

    public interface IAssembler<TObject, TConfiguration>
    {
        TObject Assemble(Microsoft.Practices.ObjectBuilder.IBuilderContext context, TConfiguration objectConfiguration,
            IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache);
    }
}

namespace Microsoft.Practices.ObjectBuilder
{
    public interface IBuilderContext
    {
    }
}
