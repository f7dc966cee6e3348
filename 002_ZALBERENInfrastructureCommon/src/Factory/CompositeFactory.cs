/*
 * Chains several factories and hands each requested name to them in order, returning the first
 * object produced.
 */
using System;
using System.Collections.Generic;

namespace ZALBEREN.Infrastructure.Common.Factory
{
    public class CompositeFactory : ICompositeFactory
    {
        /// <summary>
        /// Starts null, so AddFactories must run before Create.
        /// </summary>
        private IFactory[] _factories;

        void ICompositeFactory.AddFactories(IFactory[] factories)
        {
            AddFactories(factories);
        }

        /// <summary>
        /// Merges into the existing set, keeping earlier entries first and skipping any factory
        /// already present by Equals; for example, adding [A, B] and then [B, C] gives [A, B, C].
        /// </summary>
        public void AddFactories(IEnumerable<IFactory> factories)
        {
            List<IFactory> existingFactories = (_factories != null ) 
                ? new List<IFactory>(_factories)
                : new List<IFactory>();

            foreach (IFactory factory in factories)
            {
                if (!existingFactories.Contains(factory))
                {
                    existingFactories.Add(factory);
                }
            }

            _factories = existingFactories.ToArray();
        }

        /// <summary>
        /// Asks each factory in registration order and returns the first non-null result, or null
        /// if none produces one.
        /// </summary>
        public virtual object Create(string name)
        {
            foreach (IFactory factory in _factories)
            {
                object createdObject = factory.Create(name);

                if (createdObject != null)
                    return createdObject;
            }
            return null;
        }
    }
}
