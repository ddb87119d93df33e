/*
 * Registry of factory delegates keyed by the Name of the object each one produces. Add learns the
 * key by calling the delegate once. InvokeCreate calls the stored delegate again on every request,
 * so each lookup yields a fresh instance.
 */
using System.Collections.Generic;

namespace SelriLia
{
    public static class CreateFunctionDictionary<T> where T : class, Named.IRO
    {
        public delegate T CreateFunction();

        public interface IRO
        {
            T InvokeCreate(string createFunctionKey);
            System.Collections.Generic.ICollection<string> GetCommandNames();
        }

        public interface I : IRO
        {
            void Add(CreateFunction createDelegate, bool? replaceIfPossible = null);
            void Clear();
        }

        public static CreateFunctionDictionary<T>.I Create()
        {
            return new Concrete();
        }

        private class Concrete: CreateFunctionDictionary<T>.I, CreateFunctionDictionary<T>.IRO
        {
            Dictionary<string, CreateFunction> mCreateFuncs = new Dictionary<string, CreateFunction>();

            public Concrete()
            {
            }


            /// <summary>
            /// The delegate is called here only to read the name, and that instance is then
            /// discarded. It must return a non-null object with a non-null Name. On a duplicate
            /// name, null replaces the entry with a warning, true replaces it silently, and false
            /// reports a failure and keeps the existing entry.
            /// </summary>
            public void Add(CreateFunction createDelegate, bool? replaceIfPossible)
            {
                T dummy = createDelegate();
                if (!mCreateFuncs.ContainsKey(dummy.Name))
                {
                    mCreateFuncs.Add(dummy.Name, createDelegate);
                }
                else
                { //key already exits
                    if (replaceIfPossible.HasValue)
                    {
                        if (replaceIfPossible.Value)
                        {
                            ReplaceValue(createDelegate, dummy);
                        }
                        else
                        {
                            CONTRACTS.Fail("Unexpected code path.");
                        }
                    }
                    else
                    {
                        CONTRACTS.Warn("Attempting to add command with same name as existing command.");
                        ReplaceValue(createDelegate, dummy);
                    }
                }
            }

            private void ReplaceValue(CreateFunction createDelegate, T dummy)
            {
                mCreateFuncs.Remove(dummy.Name);
                mCreateFuncs.Add(dummy.Name, createDelegate);
            }

            public void Clear()
            {
                mCreateFuncs.Clear();
            }



            public System.Collections.Generic.ICollection<string> GetCommandNames()
            {
                // Returns the dictionary's live key collection, so it reflects later Add and Clear
                // calls.
                return mCreateFuncs.Keys;
            }




            public T InvokeCreate(string createFunctionKey)
            {
                // For an unknown key this stays default(T), which is null because T is a class,
                // and a contract failure is reported.
                T command = default(T);
                CreateFunction createFunction;
                bool found = mCreateFuncs.TryGetValue(createFunctionKey, out createFunction);
                if (found)
                {
                    command = createFunction();
                }
                else
                {
                    CONTRACTS.Fail("invalid key");
                }
                return command;
            }

        }

    }
}
