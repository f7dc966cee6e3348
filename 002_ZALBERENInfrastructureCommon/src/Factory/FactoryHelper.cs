/*
 * Fills a composite factory from the app settings entry keyed by the composite's full type name.
 * The value is a semicolon-separated list of type names. Each type is resolved and instantiated
 * with its parameterless constructor, and all of them are added to the composite in one call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace ZALBEREN.Infrastructure.Common.Factory
{
    public class FactoryHelper
    {
        /// <summary>
        /// Fails on the first name that cannot be resolved or does not implement IFactory, so none
        /// of the listed factories are added. If no setting is present, an empty array is added.
        /// </summary>
        public static void InitializeCompositeFactory(ICompositeFactory compositeFactory)
        {
            if (compositeFactory == null)
                throw new ArgumentException("CompositeFactory passed in cannot be null!", "compositeFactory");

            IEnumerable<string> factoriesToRegister = GetFactoriesToRegister(compositeFactory);

            List<IFactory> factories = new List<IFactory>();

            foreach (string factoryName in factoriesToRegister)
            {
                // Type.GetType needs an assembly-qualified name unless the type is in the calling
                // assembly or mscorlib.
                Type factoryType = Type.GetType(factoryName);

                if (factoryType == null)
                    throw new ArgumentException(string.Format("Factory {0} not found when configuring Composite Factory {1}",
                                                    factoryName, compositeFactory.GetType().Name));

                // Requires a public parameterless constructor. The as-cast turns a type that is
                // not an IFactory into null, which triggers the error below.
                IFactory factory = Activator.CreateInstance(factoryType) as IFactory;

                if (factory == null)
                    throw new ArgumentException(string.Format("Factory {0} does not implement IFactory when configuring Composite Factory {1}",
                                                    factoryName, compositeFactory.GetType().Name));

                factories.Add(factory);
            }

            compositeFactory.AddFactories(factories.ToArray());


        }

        /// <summary>
        /// For a value of "A.F, Asm;B.F, Asm;", this returns the two names; the empty entry after
        /// the trailing semicolon is dropped.
        /// </summary>
        private static IEnumerable<string> GetFactoriesToRegister(ICompositeFactory compositeFactory)
        {
            string fullName = compositeFactory.GetType().FullName;

            string factoriesConfiguration = ConfigurationManager.AppSettings[fullName];

            string[] factoryNames = (factoriesConfiguration != null) ? factoriesConfiguration.Split(';') : new string[] { };

            List<string> factoryNamesList = new List<string>();

            foreach (string name in factoryNames)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    factoryNamesList.Add(name);
                }
            }

            return factoryNamesList.ToArray();
        }

        public FactoryHelper()
        {
        }
    }
}
