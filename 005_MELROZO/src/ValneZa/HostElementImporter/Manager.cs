using System.Collections.Generic;

namespace ValneZa.HostElementImporter
{
    /// <summary>The importers registered in this process (the bridges register theirs when loaded).</summary>
    public static class Manager
    {
        private static readonly List<Base> sImporters = new List<Base>();

        public static void Register(Base iImporter)
        {
            if (!sImporters.Contains(iImporter))
            {
                sImporters.Add(iImporter);
            }
        }

        /// <summary>One binder per registered importer, made through the factory, in the order registered.</summary>
        public static IList<Binding.HostApp.I> GetBinders(Factory.I iFactory)
        {
            var binders = new List<Binding.HostApp.I>();
            foreach (Base importer in sImporters)
            {
                Binding.HostApp.I binder = importer.CreateBinder(iFactory);
                if (binder != null)
                {
                    binders.Add(binder);
                }
            }
            return binders;
        }
    }
}
