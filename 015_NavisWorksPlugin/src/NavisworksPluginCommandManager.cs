/*
 * Decides, behind a static facade, whether a ribbon command may run and runs it. The facade
 * creates one private Concrete instance on the first Run or CanBeRun call, records the host
 * version year at the same time, and forwards all later calls to it. Concrete remembers which
 * checking IDs Run has seen. Only for those IDs does CanBeRun apply the full chain: a flag fixed
 * at construction, then DLL initialisation, then a per-button check against the product singleton.
 * Run records the ID, rechecks it, then runs the matching action or calls the licence callback it
 * was given. Exceptions are reported through CONTRACTS.Fail rather than rethrown.
 */
using System;
using System.Linq;
using VerityCore;
using RomeoCore;
using GateKeeper;
using System.Collections.Generic;
using SelriLia;
using NavisWorksPlugin.SharedCode;
using NavisWorksServices.SharedCode;
using ValneZa.HostPluginQueries;

namespace NavisWorksPlugin
{
    public static class NavisworksPluginCommandManager
    {
        /// <summary>
        /// This is null until the first Run or CanBeRun call and is never replaced afterwards.
        /// </summary>
        static private Concrete sSingleton;

        static public void Run(string name, HostPluginCheckingType.ID iId, Action iExecuteMethod, Action<string> iPopLicenseMessage)
        {
            InitializeIfNull();
            sSingleton.Run(name, iId, iExecuteMethod, iPopLicenseMessage);
        }

        static public bool CanBeRun(string name, HostPluginCheckingType.ID iId)
        {
            InitializeIfNull();
            return sSingleton.CanBeRun(name, iId);
        }

        static private void InitializeIfNull()
        {
            if (sSingleton == null)
            {
                sSingleton = new Concrete();
                // The year is recorded only once, together with creating the instance, so a later
                // version change in the same process is not seen.
                ApplicationTools.SingletonInstance.SetNavisworksYearFromApiMajor(Autodesk.Navisworks.Api.Application.Version.ApiMajor);
            }
        }

        private class Concrete
        {
            /// <summary>
            /// This is computed once from DllTryLoader.IsUnencrypted() in the constructor and gates
            /// every ID type, including ExecuteMethod.
            /// </summary>
            bool mIsRunnable;
            /// <summary>
            /// These are the IDs that Run has been called with. The HashSet makes repeated adds a
            /// no-op, and CanBeRun only does real checks for members.
            /// </summary>
            HashSet<HostPluginCheckingType.ID> mKnownProductAccesses = null;

            public Concrete()
            {
                mKnownProductAccesses = new HashSet<HostPluginCheckingType.ID>();
                SetIsRunnable();
            }

            void SetIsRunnable()
            {
                DllTryLoader loader = new DllTryLoader();
                mIsRunnable = loader.IsUnencrypted();
            }

            internal void Run(string name, HostPluginCheckingType.ID iId, Action iExecuteMethod, Action<string> iPopLicenseMessage)
            {
                try
                {
                    // The ID is added before the check below, so even the first Run of an ID goes
                    // through the full check rather than the shortcut in CanBeRun.
                    if (mKnownProductAccesses != null)
                    {
                        mKnownProductAccesses.Add(iId);
                    }
                    else
                    {
                        CONTRACTS.Fail("accesses is null, bad things may happen.");
                    }

                    bool canBeRun = CanBeRun(name, iId);
                    if (canBeRun)
                    {
                        Action<string> toExecute = null;
                        toExecute = GetRunAction(iId, iExecuteMethod);
                        if (toExecute != null)
                        {
                            // The command name is passed on so the Verity and Romeo actions can
                            // pick the button executioner; the ExecuteMethod wrapper ignores it.
                            toExecute(name);
                        }
                        else
                        {
                            CONTRACTS.Fail("action to do is null");
                        }
                    }
                    else
                    {
                        // This is the handler's PopLicenseMessage when called from ExecuteCommand.
                        iPopLicenseMessage(name);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from the callback and from the checks end here and do not reach
                    // the host.
                    CONTRACTS.Fail(e.Message);
                }
            }

            Action<string> GetRunAction(HostPluginCheckingType.ID iId, Action iExecuteMethod)
            {
                Action<string> toExecute = null;
                switch (iId)
                {
                    case HostPluginCheckingType.ID.VerityCore:
                        toExecute = RunVerityCore;
                        break;
                    case HostPluginCheckingType.ID.RomeoCore:
                        toExecute = RunRomeoCore;
                        break;
                    case HostPluginCheckingType.ID.ExecuteMethod:
                        if (iExecuteMethod != null)
                        {
                            // This adapts the parameterless override to Action<string> by
                            // discarding the name.
                            toExecute = (string name) => { iExecuteMethod(); };
                        }
                        else
                        {
                            CONTRACTS.Fail("did not expect iExecutablemethod To Be null");
                        }
                        break;
                    // When Fail returns, NotApplicable and unknown IDs yield a null action, which
                    // Run reports as a separate failure.
                    case HostPluginCheckingType.ID.NotApplicable:
                        CONTRACTS.Fail("can't run this type");
                        break;
                    default:
                        CONTRACTS.Fail("unexpected value");
                        break;
                }
                return toExecute;
            }

            Func<string, bool> GetCanBeRunFunction(HostPluginCheckingType.ID iId)
            {
                Func<string, bool> CanBeRunfunction = null;
                switch (iId)
                {
                    case HostPluginCheckingType.ID.VerityCore:
                        // The chain must be built per call; Check captures mIsRunnable by value
                        // when the chain is built.
                        CanBeRunfunction = Check(mIsRunnable, CanInitializeVerityCoreDll, CanRunVerityCore);
                        break;
                    case HostPluginCheckingType.ID.RomeoCore:
                        CanBeRunfunction = Check(mIsRunnable, CanInitializeRomeoCoreDll, CanRunRomeoCore);
                        break;
                    case HostPluginCheckingType.ID.ExecuteMethod:
                        // ExecuteMethod depends only on the construction-time flag and loads no
                        // product DLL.
                        CanBeRunfunction = (string name) => { return mIsRunnable; };
                        break;
                    case HostPluginCheckingType.ID.NotApplicable:
                        CONTRACTS.Fail("can't run this type");
                        break;
                    default:
                        CONTRACTS.Fail("unexpected value");
                        break;
                }
                return CanBeRunfunction;
            }

            /// <summary>
            /// A new loader is created and initialisation is attempted on every check; nothing is
            /// cached here.
            /// </summary>
            private bool CanInitializeRomeoCoreDll()
            {
                DllTryLoader loader = new DllTryLoader();
                return loader.TryInitializeRomeocore();
            }

            private bool CanInitializeVerityCoreDll()
            {
                DllTryLoader loader = new DllTryLoader();
                return loader.TryInitializeVeritycore();
            }

            /// <summary>
            /// The chain stops at the first false. For example, with iCanLoadProduct false, neither
            /// iCanRun nor the product check is called, so no DLL initialisation is attempted.
            /// </summary>
            static private Func<string, bool> Check(bool iCanLoadProduct, Func<bool> iCanRun, Func<string, bool> iLoadProductAndCheckCanRun)
            {
                Func<string, bool> toReturn = (string name) =>
                {
                    bool b = false;
                    if (iCanLoadProduct)
                    {
                        if (iCanRun())
                        {
                            b = iLoadProductAndCheckCanRun(name);
                        }
                        else
                        {
                            b = false;
                        }
                    }
                    else
                    {
                        b = false;
                    }
                    return b;
                };
                return toReturn;
            }


            private bool CanRunRomeoCore(string name)
            {
                ValneZa.Product.I product = GetRomeoProduct();
                return CanRunInternal(product, name);
            }

            private bool CanRunVerityCore(string name)
            {
                ValneZa.Product.I product = GetVerityProduct();
                return CanRunInternal(product, name);
            }

            /// <summary>
            /// A fresh executioner is created from the name each time, so each button supplies its
            /// own rule for the given product.
            /// </summary>
            bool CanRunInternal(ValneZa.Product.I product, string name)
            {
                NavisworksButtonPressExecutioner nvc = NavisworksButtonPressExecutioner.Create(name);
                bool shouldRunIfCantBeExecuted = false;
                bool canBeRun = nvc.CanBeExecuted(product, shouldRunIfCantBeExecuted);
                return canBeRun;
            }

            /// <summary>
            /// If mKnownProductAccesses were null, this returns false for every ID.
            /// </summary>
            internal bool CanBeRun(string name, HostPluginCheckingType.ID iId)
            {
                bool b = false;
                if (mKnownProductAccesses != null)
                {
                    // A true value here leads to the full check despite the name. An ID that Run
                    // has not yet recorded is reported runnable without loading anything. For
                    // example, before the first Run of any VerityCore command, CanExecuteCommand
                    // enables every Verity button; after that Run, each query initialises the DLL
                    // and asks the product.
                    bool shouldBailOut = mKnownProductAccesses.Contains(iId);
                    if (shouldBailOut == false)
                    {
                        b = true;
                    }
                    else
                    {
                        try
                        {
                            Func<string, bool> canbeRun = null;
                            canbeRun = GetCanBeRunFunction(iId);
                            if (canbeRun != null)
                            {
                                b = canbeRun(name);
                            }
                            else
                            {
                                // A null function comes from NotApplicable or unknown IDs, so such
                                // commands are refused once recorded.
                                b = false;
                                CONTRACTS.Fail("action to do is null");
                            }
                        }
                        catch (Exception e)
                        {
                            b = false;
                            CONTRACTS.Fail(e.Message);
                        }
                    }
                }
                return b;
            }

            private void RunRomeoCore(string name)
            {
                ValneZa.Product.I product = GetRomeoProduct();
                RunInternal(product, name);
            }

            private void RunVerityCore(string name)
            {
                ValneZa.Product.I product = GetVerityProduct();
                RunInternal(product, name);
            }

            /// <summary>
            /// Failures in Execute are reported through Fail and not rethrown, so Run treats the
            /// command as finished.
            /// </summary>
            void RunInternal(ValneZa.Product.I product, string name)
            {
                NavisworksButtonPressExecutioner nvc = NavisworksButtonPressExecutioner.Create(name);
                try
                {
                    nvc.Execute(product);
                }
                catch
                {
                    CONTRACTS.Fail("uh oh ");
                }
            }

            private ValneZa.Product.I GetVerityProduct()
            {
                // creates object
                Func<ValneZa.Product.I> f = () => { return VerityCore.VerityProduct.SingletonInstance; };
                // The factory passes the product singleton to the host query object rather than a
                // product instance.
                IRO iro = HostPluginQueriesNavisworks.Create(f);
                ValneZa.Product.I product = null;
                // product starts null and is filled through the ref argument. Both the check and
                // run paths call this each time a Verity command is checked or run.
                VerityProduct.CreateOrGetApplicationControllerSingleton(ref product, false, iro, false);
                return product;
            }

            private ValneZa.Product.I GetRomeoProduct()
            {
                // creates object
                Func<ValneZa.Product.I> f = () => { return RomeoCore.RomeoProduct.SingletonInstance; };
                IRO iro = HostPluginQueriesNavisworks.Create(f);
                ValneZa.Product.I toReturn = null;
                // This mirrors the Verity path with the Romeo singleton; toReturn is filled
                // through the ref argument.
                RomeoProduct.CreateOrGetApplicationControllerSingleton(ref toReturn, false, iro, false);
                return toReturn;
            }
        }
    }
}
