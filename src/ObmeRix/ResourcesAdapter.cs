using System.Resources;

namespace BelraVex.ObmeRix
{
    public static class ResourcesAdapter
    {
        private static readonly ResourceManager Resources =
            new ResourceManager("BelraVex.ObmeRix.Resources", typeof(ResourcesAdapter).Assembly);

        /// <summary>
        /// A string of this assembly's resources; null where there is none.
        /// </summary>
        public static string Get(string name)
        {
            return Resources.GetString(name);
        }
    }
}
