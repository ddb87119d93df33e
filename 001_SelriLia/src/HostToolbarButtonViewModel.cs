/*
 * Holds what a host toolbar button needs in order to emit generated C# source lines. That is a
 * dialog view model, a product name, two caller-supplied generators that return lines of code for
 * a given variable name, a checking-type ID, optional execution code and a flag for loading the
 * host document. Create passes every argument straight to Concrete, which keeps them unchanged.
 * The Get methods produce lines on demand, so a generator runs only when its code is requested,
 * and it runs again on every request.
 */
namespace SelriLia
{
    using System;
    using System.Collections.Generic;

    public static partial class HostToolbarButtonViewModel
    {
        public static I Create(DialogItemViewModel.I iViewModel, string iProductName, Func<string, List<string>> iMethodToCreateInitializationCode, Func<string, List<string>> iGetLicenseCheckingCodeMethod, HostPluginCheckingType.ID iID, List<string> iExecutionCode, bool iShouldLoadHostDocument)
        {
            return new Concrete(iViewModel, iProductName, iMethodToCreateInitializationCode, iGetLicenseCheckingCodeMethod, iID, iExecutionCode, iShouldLoadHostDocument);
        }

        private class Concrete : I
        {
            private readonly DialogItemViewModel.I mViewModel;
            /// <summary>
            /// Either generator may be null. The matching Get method then reports through
            /// CONTRACTS.Fail and returns null rather than an empty list.
            /// </summary>
            private Func<string, List<string>> mProductInitializationCodeGenerationMethod = null;
            private Func<string, List<string>>  mGetLicenseCheckingCodeMethod = null;
            private Func<string, List<string>> mGetCheckingTypeCodeMethod = null;
            private string mProductName = null;
            private HostPluginCheckingType.ID mID;
            private List<string> mExecutionCode;
            /// <summary>
            /// The initial value true is never seen, because the constructor always overwrites it
            /// with the flag it is given.
            /// </summary>
            private bool mShouldLoadHostDocument = true;

            public Concrete(DialogItemViewModel.I viewModel, string iProductName, Func<string, List<string>> iMethodToCreateInitializationCode, Func<string, List<string>> iGetLicenseCheckingCodeMethod, HostPluginCheckingType.ID iID, List<string> iExecutionCode, bool iShouldLoadHostDocument)
            {
                mProductName = iProductName;
                mViewModel = viewModel;
                mProductInitializationCodeGenerationMethod = iMethodToCreateInitializationCode;
                mGetLicenseCheckingCodeMethod = iGetLicenseCheckingCodeMethod;
                mID = iID;
                mExecutionCode = iExecutionCode;
                mShouldLoadHostDocument = iShouldLoadHostDocument;

            }
            public DialogItemViewModel.I ViewModel
            {
                get
                {
                    return mViewModel;
                }
            }

            public List<string> GetProductInitializationCode(string iVariableNameForTheProductToCreate)
            {
                List<string> list = null;
                if(mProductInitializationCodeGenerationMethod != null)
                {
                    // The variable name is passed through untouched, and the generator decides how
                    // it appears in the returned lines.
                    list = mProductInitializationCodeGenerationMethod.Invoke(iVariableNameForTheProductToCreate);
                }
                else
                {
                    CONTRACTS.Fail("code generator is null");
                }
                return list;
            }
            public string GetProductName()
            {
                return mProductName;
            }
            public List<string> GetLicenseCheckingCode(string iVariableNameForGatekeeperTryLoader)
            {
                    List<string> list = null;
				if(mGetLicenseCheckingCodeMethod != null)
				{
                    list = mGetLicenseCheckingCodeMethod.Invoke(iVariableNameForGatekeeperTryLoader);
                }
                else
                {
                    CONTRACTS.Fail("code generator is null");
                }
                return list;
            }

            public List<string> GetCheckingTypeCode(string iVariableNameForTheIDToDefine)
            {
                List<string> code = new List<string>();
                // Produces one assignment line from the enum name of mID. For example, variable
                // "checkType" and a member named Foo give "checkType =
                // HostPluginCheckingType.ID.Foo;". A new list is built on each call.
                code.Add(iVariableNameForTheIDToDefine + " = HostPluginCheckingType.ID." + mID.ToString()+";");
                return code;
            }

            public List<string> TryGetExecutionCode()
            {
                // Returns the stored list itself, which may be null. Changes a caller makes to it
                // are seen by every later caller.
                return mExecutionCode;
            }

            public bool ShouldLoadHostDocument()
            {
                return mShouldLoadHostDocument;
            }
        }

        public interface I : IRO
        {
            DialogItemViewModel.I ViewModel
            {
                get;
            }
            List<string> GetProductInitializationCode(string iVariableNameForTheProductToCreate);
            string GetProductName();

            List<string> GetLicenseCheckingCode(string iVariableNameForGatekeeperTryLoader);
            List<string> GetCheckingTypeCode(string iVariableNameForTheIDToDefine);

            List<string> TryGetExecutionCode();

            bool ShouldLoadHostDocument();
        }
    }
}
