/*
 * Minimal read-only name holder; Create wraps a string in a private implementation. Named.IRO is
 * also the constraint CreateFunctionDictionary uses to key its factories by Name.
 */
namespace SelriLia
{
    public static class Named
    {
        public interface IRO
        {
            string Name
            {
                get;
            }
        }

        public static IRO Create(string name)
        {
            return new Concrete(name);
        }

        private class Concrete: Named.IRO
        {
            private string mName;

            public Concrete(string name)
            {
                mName = name;
            }

            public string Name
            {
                get
                {
                    return mName;
                }
            }

        }


    }
}
