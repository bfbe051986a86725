/*
 * Wraps a .NET ResourceManager for one resource class and looks up strings by name in the current
 * UI culture.
 */
using System;
using System.Resources;

namespace WELSANEX.RESOURCES
{
    /// <summary>
    /// Teksty klasy zasobów (resx)
    /// </summary>
    public class ResourceMgr
    {
        private readonly ResourceManager resourceManager;

        public ResourceMgr(Type resourceType)
        {
            resourceManager = new ResourceManager(resourceType);
        }

        public string GetString(string name)
        {
            // Gives null when the name is not found.
            return resourceManager.GetString(name);
        }
    }
}
